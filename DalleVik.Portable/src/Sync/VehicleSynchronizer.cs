/*
 * Synchronizes the user's vehicles between the local user repository and the remote vehicle
 * service, then synchronizes maintenance records. The inherited change sets LocalsToDelete,
 * LocalsToPersist, RemotesToDelete, RemotesToCreate and RemotesToUpdate drive both update
 * overrides. A VehiclesChangedMesssage is published afterwards only if any of those sets has
 * entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Splat;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using DalleVik.Portable.Storage;

namespace DalleVik.Portable.Sync
{
	public class VehicleSynchronizer : SynchronizerBase<Vehicle>, IEnableLogger, IMessenger
	{
		IVehicleServiceClient vehicleServiceClient;
		UserRepository userRepository;
		IMaintenanceRecordServiceClient maintenanceRecordServiceClient;

		public VehicleSynchronizer(UserRepository userRepository, IVehicleServiceClient vehicleServiceClient, IMaintenanceRecordServiceClient maintenanceRecordServiceClient)
		{
			this.userRepository = userRepository;
			this.vehicleServiceClient = vehicleServiceClient;
			this.maintenanceRecordServiceClient = maintenanceRecordServiceClient;
		}

		/// <summary>
		/// True when at least one of the five inherited change sets is non-empty.
		/// </summary>
		bool HasSynced =>
			LocalsToDelete.Any()
				|| LocalsToPersist.Any()
				|| RemotesToDelete.Any()
				|| RemotesToCreate.Any()
				|| RemotesToUpdate.Any();

		public async override Task Synchronize()
		{
			// Vehicles are synchronized first, then a new maintenance record synchronizer is built
			// and run on each call.
			await base.Synchronize();
			var maintenanceRecordSynchronizer = new MaintenanceRecordSynchronizer(userRepository, maintenanceRecordServiceClient);
			await maintenanceRecordSynchronizer.Synchronize();

			if(HasSynced)
				this.Publish(new VehiclesChangedMesssage());
		}

		protected async override Task<IEnumerable<Vehicle>> GetLocalModels()
		{
			var user = await userRepository.Get(true).ConfigureAwait(false);
			return user.Vehicles;
		}

		protected async override Task<IEnumerable<Vehicle>> GetRemoteModels()
		{
			return await vehicleServiceClient.Get().ConfigureAwait(false);
		}

		protected async override Task UpdateLocalModels()
		{ 
			var user = await userRepository.Get(true).ConfigureAwait(false);
			var vehicles = user.Vehicles;

			// Deletes match local vehicles by Guid, and one with no local match is skipped.
			foreach (var deletedVehicle in LocalsToDelete)
			{
				var v = vehicles.FirstOrDefault(x => x.Guid == deletedVehicle.Guid);
				if (v != null)
				{
					vehicles.Remove(v);
				}
			}
			// Removing any vehicle with the same Guid before adding stops duplicate Guids, but a
			// replaced vehicle moves to the end of the list.
			foreach (var newV in LocalsToPersist)
			{
				var v = vehicles.FirstOrDefault(x => x.Guid == newV.Guid);
				if(v != null)
				{
					vehicles.Remove(v);
				}

				vehicles.Add(newV);
			}
			// The edited list is written back to the user in a single upsert.
			await userRepository.Upsert(u => u.Vehicles = vehicles);

		}

		protected async override Task UpdateRemoteModels()
		{
			foreach (var v in RemotesToDelete)
			{
				// A vehicle's remote maintenance records are deleted before the vehicle itself.
				await maintenanceRecordServiceClient.DeleteForVehicle(v.Guid).ConfigureAwait(false);
				await vehicleServiceClient.Delete(v).ConfigureAwait(false);
			}
			foreach (var v in RemotesToCreate)
				await vehicleServiceClient.Create(v).ConfigureAwait(false);
			foreach (var v in RemotesToUpdate)
				await vehicleServiceClient.Update(v).ConfigureAwait(false);
		}
	}
}
