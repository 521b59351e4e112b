/*
 * Serves service-bulletin notifications for a vehicle, preferring a fresh download and falling
 * back to the list stored on the matching garage vehicle. Downloaded bulletins are converted and
 * sorted into a fixed display order. They are written back to the garage only when their ids or
 * order differ from the stored list. Vehicles are matched by exact VIN.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using Splat;

namespace DalleVik.Portable.Services
{
	public class VehicleNotificationService : ServiceClientBase, IVehicleNotificationService, IEnableLogger
	{
		#region Fields

		private readonly IGarageService garageService;

		#endregion Fields

		private VehicleNotificationServiceClient dtoClient;

		#region Constructors

		public VehicleNotificationService(VehicleNotificationServiceClient dtoClient, IGarageService garageService, HttpClient httpClient, IAuthStateService authService) : base(httpClient, authService)
		{
			this.dtoClient = dtoClient;
			this.garageService = garageService;
		}

		#endregion Constructors

		#region Methods

		public async Task<ObservableCollection<VehicleNotification>> GetVehicleNotifications(string vin)
		{
			if (string.IsNullOrWhiteSpace(vin))
			{
				return null;
			}

			ObservableCollection<VehicleNotification> results;

			try
			{
				results = await GetRemoteVehicleNotifications(vin);
			}
			catch (Exception)
			{
				results = null;
			}

			// A download that throws, returns nothing or sorts to null counts as a miss, and only
			// then is the stored list used; the two are never merged.
			if (results == null || results.Count == 0)
			{
				var localNotifications = GetLocalVehicleNotifications(vin);
				// An unknown VIN or no stored list gives null.
				if (localNotifications == null) return null;
				results = localNotifications;
			}
			else
			{
				await SaveVehicleNotifications(results, vin);
			}

			return results;
		}

		public ObservableCollection<VehicleNotification> GetLocalVehicleNotifications(string vin)
		{
			var vehicle = GetVehicle(vin);

			if (vehicle == null) return null;

			return vehicle.VehicleNotifications;
		}

		public async Task<ObservableCollection<VehicleNotification>> GetRemoteVehicleNotifications(string vin)
		{
			var results = await dtoClient.Get(vin);

			if (results == null)
			{
				return null;
			}

			var collection = results.ConvertToVehicleNotificationCollection();

			collection = GetSortedCollection(collection);
			
			return collection;
		}

		public ObservableCollection<VehicleNotification> GetSortedCollection(ObservableCollection<VehicleNotification> collection)
		{
			if (collection == null || collection.Count() == 0) { return null; }

			// Groups pending safety bulletins first, then other pending ones, then completed ones,
			// each newest first. For example, completed C (day 5), pending non-safety B (day 3)
			// and pending safety D (day 2) and A (day 1) come out as D, A, B, C. Empty input
			// returns null.
			var completedNotifications = collection.Where(s => s.IsServiceCompleted).OrderByDescending(s => s.PostedDate);

			var pendingSafetyNotifications = collection.Where(s => !s.IsServiceCompleted && s.Type == VehicleNotificationType.Safety).OrderByDescending(s => s.PostedDate);

			var pendingNonSafetyNotifications = collection.Where(s => !s.IsServiceCompleted && !(s.Type == VehicleNotificationType.Safety)).OrderByDescending(s => s.PostedDate);

			ObservableCollection<VehicleNotification> results = new ObservableCollection<VehicleNotification>();

			results.AddRange(pendingSafetyNotifications);

			results.AddRange(pendingNonSafetyNotifications);

			results.AddRange(completedNotifications);

			return results;
		}

		private Vehicle GetVehicle(string vin)
		{
			var vehicles = garageService.GarageMembers.OfType<Vehicle>();

			if (vehicles == null) return null;

			return vehicles.FirstOrDefault(v => v.Vin == vin);
		}

		private async Task SaveVehicleNotifications(ObservableCollection<VehicleNotification> collection, string vin)
		{
			var vehicle = GetVehicle(vin);

			if (collection == null || collection?.Any() != true || vehicle == null)
			{
				return;
			}

			bool hasChanges = false;

			// Compares ids position by position, so the same bulletins reordered count as a
			// change, while edited fields under unchanged ids do not.
			if (vehicle.VehicleNotifications != null && vehicle.VehicleNotifications.Count == collection.Count)
			{
				for (int i = 0; i < vehicle.VehicleNotifications.Count; i++)
				{
					if (vehicle.VehicleNotifications[i].VehicleNotificationId != collection[i].VehicleNotificationId)
					{
						hasChanges = true;
						break;
					}
				}
			}
			else
			{
				hasChanges = true;
			}

			if (hasChanges)
			{
				vehicle.VehicleNotifications = collection;
				await garageService.UpsertVehicle(vehicle, true, false, true);
			}
		}

		#endregion Methods
	}
}
