/*
 * Keeps the app's in-memory garage: a list of members built from stored vehicles and from
 * equipment turned into generators, plus one selected member, and announces changes through
 * PropertyChanged, two custom events and event-hub messages. The constructor starts initialization
 * in the background and subscribes to authentication-state and sync-completed messages, which
 * clear or reload the list. Changing the selection stops Bluetooth telemetry for the old
 * generator, starts it for the new one, refreshes the new member's remote data and writes its Guid
 * into the stored user record. Maintenance records and reminders are written to local repositories
 * first and synchronized afterwards in the background. Warranties and maintenance catalogs are
 * read from caches and fetched from services only when missing or expired.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Services.ConnectedVehicle;
using DalleVik.Portable.Services.ModelHealthSpecifications;
using DalleVik.Portable.BluetoothLE;
using DalleVik.Portable.BluetoothLEPowerGen;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Exceptions;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.ConnectedVehicle.Telemetry;
using DalleVik.Portable.Services.Equipments;
using DalleVik.Portable.Storage;
using DalleVik.Portable.Synchronizer2;
using Splat;

namespace DalleVik.Portable.Services
{
	/// <summary>
	/// GarageMembers is replaced with a new collection rather than changed in place, so listeners
	/// learn of changes through the property setter and OnGarageMembersChanged.
	/// </summary>
	public class GarageService : IGarageService, IEnableLogger, INotifyPropertyChanged
	{
		/// <summary>
		/// Used by the retry loop in InitializeSelectedGarageMember, which waits this long after
		/// each fetch that finds no members.
		/// </summary>
		const int SynchronizeVehicleAttemptDelayInMilliseconds = 1000;
		/// <summary>
		/// The retry loop counts from 0 up to and including this value, so it makes up to six
		/// fetches and waits about six seconds in total before giving up.
		/// </summary>
		const int SynchronizeVehicleMaxAttempts = 5;

		readonly IRepository<Vehicle> vehicleRepository;
		readonly ISingletonRepository<User> userRepository;
		readonly IVinServiceClient vinServiceClient;
		readonly IWarrantyCache warrantyCache;
		readonly IMaintenanceVehicleCategoriesCache maintenanceVehicleCategoriesCache;
		readonly IEventHub eventHub;
		readonly ISynchronizer synchronizer;
		readonly IMaintenanceService maintenanceService;
		readonly MaintenanceRecordRepository maintenanceRecordRepository;
		readonly IRepository<MaintenanceReminder> maintenanceReminderRepository;
		readonly IEquipmentTelemetryService equipmentTelemetryService;
		readonly IVehicleDataService vehicleDataService;
		readonly IConnectedVehicleSecuritySettingsService connectedVehicleSecuritySettingsService;
		readonly IConnectedVehicleHealthService connectedVehicleHealthService;
		readonly IConnectedVehicleLocationService connectedVehicleLocationService;
		readonly IModelHealthSpecificationsServiceClient modelHealthSpecificationsServiceClient;
		readonly IMaintenanceRecordServiceClient maintenanceRecordServiceClient;
		readonly IFeatureService featureService;
		readonly IEquipmentService equipmentService;
		readonly IEnumerable<IBluetoothLEService> bluetoothLEServices;
		readonly IThreadInvocationHelper threadHelper;
		readonly IDTCService dTCService;
		/// <summary>
		/// Serializes InitializeSelectedGarageMember, which can be started at the same time by the
		/// constructor, the authentication subscription and RefreshGarageMembers; it is released in
		/// the finally block only when WaitAsync reported that it was taken.
		/// </summary>
		readonly SafeMutex initializeMutex = new SafeMutex();
		readonly IRolesService rolesService;
		readonly IVehiclePrivacySettingsService vehiclePrivacySettingsService;
		readonly IAuthStateService authStateService;
		readonly IFCSService fcsService;
		readonly INetworkConnectivityService networkConnectivityService;

		/// <summary>
		/// Holds the subscription returned by the event hub; it is set once in the constructor.
		/// </summary>
		object authenticationChangedMessageToken;
		object syncCompletedMessageToken;

		public event PropertyChangedEventHandler PropertyChanged;

		IGarageable selectedGarageMember;
		/// <summary>
		/// Gets the currently-selected <see cref="Models.IGarageable"/>.
		/// </summary>
		/// <value>The selected garage member.</value>
		public IGarageable SelectedGarageMember
		{
			get { return this.selectedGarageMember; }
			protected set
			{
				// object.Equals is used, so assigning the same instance raises nothing, while a
				// different instance with the same Guid still raises PropertyChanged.
				if (Equals(this.selectedGarageMember, value))
					return;

				this.selectedGarageMember = value;

				this.RaisePropertyChanged();
			}
		}

		IEnumerable<IGarageable> garageMembers = new List<IGarageable>();
		/// <summary>
		/// Gets the list of garage members.
		/// </summary>
		public IEnumerable<IGarageable> GarageMembers
		{
			get { return this.garageMembers; }
			protected set
			{
				// object.Equals on the collection objects: a new List with the same members still
				// counts as a change, while assigning the shared Enumerable.Empty instance twice
				// does not.
				if (Equals(this.GarageMembers, value))
					return;

				this.garageMembers = value;

				// SkuGarageMembers and OffBrandGarageMembers are computed from GarageMembers, so
				// they are announced whenever the list itself changes.
				this.RaisePropertyChanged(nameof(SkuGarageMembers));
				this.RaisePropertyChanged(nameof(OffBrandGarageMembers));
				this.RaisePropertyChanged();
			}
		}

		/// <summary>
		/// Filtered lazily on each read, so the result follows whatever list is current when it is
		/// enumerated; null when GarageMembers is null.
		/// </summary>
		public IEnumerable<IGarageable> SkuGarageMembers => GarageMembers?.Where(a => a.VehicleIsAssociatedWithAppSku);
		public IEnumerable<IGarageable> OffBrandGarageMembers => GarageMembers?.Where(a => !a.VehicleIsAssociatedWithAppSku);

		/// <summary>
		/// InitializeSelectedGarageMember sets this field directly in its finally block and raises
		/// the notification itself, bypassing the setter below.
		/// </summary>
		bool isInitialized = false;
		/// <summary>
		/// Gets a value indicating whether this instance is initialized.
		/// </summary>
		/// <value><c>true</c> if this instance is initialized; otherwise, <c>false</c>.</value>
		public bool IsInitialized
		{
			get { return this.isInitialized; }
			protected set
			{
				if (this.isInitialized == value)
					return;

				this.isInitialized = value;

				this.RaisePropertyChanged();
			}
		}

		/// <summary>
		/// Occurs when selected <see cref="IGarageable"/> changed.
		/// </summary>
		public event EventHandler<IGarageable> OnSelectedGarageMemberChanged;

		/// <summary>
		/// Occurs when garage members changed.
		/// </summary>
		public event EventHandler<IEnumerable<IGarageable>> OnGarageMembersChanged;

		/// <summary>
		/// Stores the dependencies, starts initialization without awaiting it, then subscribes to
		/// messages; a message can therefore arrive while that first initialization is still
		/// running, and the mutex orders the two.
		/// </summary>
		public GarageService(ISingletonRepository<User> userRepository, IVinServiceClient vinServiceClient, IEventHub eventHub, IWarrantyCache warrantyCache, IMaintenanceVehicleCategoriesCache maintenanceVehicleCategoriesCache, ISynchronizer synchronizer, IRepository<Vehicle> vehicleRepository, IMaintenanceService maintenanceService, MaintenanceRecordRepository maintenanceRecordRepository, IRepository<MaintenanceReminder> maintenanceReminderRepository, IEquipmentTelemetryService equipmentTelemetryService, IVehicleDataService vehicleDataService, IConnectedVehicleSecuritySettingsService connectedVehicleSecuritySettingsService, IConnectedVehicleHealthService connectedVehicleHealthService, IConnectedVehicleLocationService connectedVehicleLocationService, IModelHealthSpecificationsServiceClient modelHealthSpecificationsServiceClient, IMaintenanceRecordServiceClient maintenanceRecordServiceClient, IFeatureService featureService, IEquipmentService equipmentService, IThreadInvocationHelper threadHelper, IDTCService dTCService, IRolesService rolesService, IVehiclePrivacySettingsService vehiclePrivacySettingsService, IAuthStateService authStateService, IEnumerable<IBluetoothLEService> bluetoothLEServices, IFCSService fcsService, INetworkConnectivityService networkConnectivityService)
		{
			this.userRepository = userRepository;
			this.vinServiceClient = vinServiceClient;
			this.eventHub = eventHub;
			this.warrantyCache = warrantyCache;
			this.maintenanceVehicleCategoriesCache = maintenanceVehicleCategoriesCache;
			this.vehicleRepository = vehicleRepository;
			this.synchronizer = synchronizer;
			this.maintenanceService = maintenanceService;
			this.maintenanceRecordRepository = maintenanceRecordRepository;
			this.maintenanceReminderRepository = maintenanceReminderRepository;
			this.equipmentTelemetryService = equipmentTelemetryService;
			this.vehicleDataService = vehicleDataService;
			this.connectedVehicleSecuritySettingsService = connectedVehicleSecuritySettingsService;
			this.connectedVehicleHealthService = connectedVehicleHealthService;
			this.connectedVehicleLocationService = connectedVehicleLocationService;
			this.modelHealthSpecificationsServiceClient = modelHealthSpecificationsServiceClient;
			this.maintenanceRecordServiceClient = maintenanceRecordServiceClient;
			this.featureService = featureService;
			this.equipmentService = equipmentService;
			this.bluetoothLEServices = bluetoothLEServices;
			this.threadHelper = threadHelper;
			this.dTCService = dTCService;
			this.rolesService = rolesService;
			this.vehiclePrivacySettingsService = vehiclePrivacySettingsService;
			this.authStateService = authStateService;
			this.fcsService = fcsService;
			this.networkConnectivityService = networkConnectivityService;

			// overrideSelection is true so the user's stored selection is read from the repository
			// even if a member was already chosen.
			threadHelper.InvokeOnBackgroundThread(async () => await InitializeSelectedGarageMember(true))
			            .Forget();

			if (this.authenticationChangedMessageToken == null)
			{
				// Any state other than Authenticated empties the garage; on authentication the
				// garage is rebuilt only when nothing is selected or the list is empty.
				this.authenticationChangedMessageToken = eventHub.SubscribeWithKeepAlive<AuthenticationStateChangedMessage>(msg =>
				{
					if (msg.NewAuthenticationState != AuthenticationState.Authenticated)
					{
						this.threadHelper.InvokeOnMainThreadAsync(async () =>
						{
							// The shared empty sequence is assigned first, then the null selection
							// stops watching the old member and clears the user's stored selected
							// Guid.
							this.GarageMembers = Enumerable.Empty<IGarageable>();
							await SetSelectedGarageMember(null);
						});
					}
					else if (this.SelectedGarageMember == null || (GarageMembers != null && GarageMembers.Any() == false))
					{
						// Called with overrideSelection false: when a member is still selected but
						// the list is empty, initialization only re-raises both events and returns
						// without loading anything.
						threadHelper.InvokeOnBackgroundThread(async () => await InitializeSelectedGarageMember())
						            .Forget();
					}
				});
			}

			if (this.syncCompletedMessageToken == null)
			{
				// Every completed synchronization reloads the list and merges it into the current
				// one.
				this.syncCompletedMessageToken = eventHub.Subscribe<SyncCompletedMessage>(async msg =>
				{
					await RefreshGarageMembers();
				});
			}
		}

		/// <summary>
		/// Generators come first in the result, then vehicles in GetVehicles order; items from
		/// GetAllEquipment that are not Equipment are dropped.
		/// </summary>
		public async Task<IEnumerable<IGarageable>> GetAllGarageMembers()
		{
			var results = new List<IGarageable>();


			var e = await this.equipmentService.GetAllEquipment();
			var equipment = new List<IGarageable>(e);

			foreach (var garageable in equipment)
			{
				if (garageable is Equipment equip)
				{
					// A new Generator is built on every call and its connected data is replaced
					// with an empty ConnectedGeneratorData, so instances differ between calls and
					// callers match members by Guid.
					var generator = Generator.Parse(equip);
					generator.ConnectedDataProperties = new ConnectedGeneratorData();
					results.Add(generator);
				}
			}

			var v = await GetVehicles();
			var vehicles = v?.ToList();

			if (authStateService.CurrentState == AuthenticationState.Authenticated)
			{
				// Vehicle policies are refreshed only for a signed-in user, and the garage list is
				// returned without waiting for that update.
				rolesService.UpdateVehiclePolicies(vehicles).Forget();
			}

			results.AddRange(vehicles);
			return results;
		}

		/// <summary>
		/// Reloads all members, merges them into a copy of the current list using Guid equality,
		/// and publishes only when the merge reports a change; it then keeps the selection valid.
		/// </summary>
		public async Task RefreshGarageMembers()
		{
			var updatedGarageMembers = await GetAllGarageMembers();

			var comparer = new DelegateEqualityComparer<IGarageable>((a, b) => a.Guid.Equals(b.Guid), g => g.GetHashCode());
			// A copy is merged so the published list is not changed under its readers, and the new
			// instance passes the setter's equality check.
			var existingGarageMembers = GarageMembers.ToList();
			var garageMembersChanged = existingGarageMembers.ReplaceAndPreserveEqualItems(updatedGarageMembers, comparer);
			if (garageMembersChanged)
			{
				this.GarageMembers = existingGarageMembers;
				this.OnGarageMembersChanged?.Invoke(this, this.GarageMembers);
			}

			// The selected member is looked up by Guid because merged items may be new instances.
			if (this.SelectedGarageMember != null)
			{
				var selectedGarageMember = this.GarageMembers
				                               .FirstOrDefault(a => a.Guid == SelectedGarageMember.Guid);
				if (selectedGarageMember == null)
				{
					// When the selected member has disappeared, the first SKU member is chosen; if
					// there is none, null is passed, which clears the selection and the stored
					// Guid.
					threadHelper.InvokeOnMainThreadAsync(() => this.SetSelectedGarageMember(this.SkuGarageMembers.FirstOrDefault()))
					            .Forget();
				}
			}
			else
			{
				// The list was just loaded, so initialization skips its own fetch;
				// overrideSelection lets it restore the user's stored selection.
				threadHelper.InvokeOnMainThreadAsync(() => this.InitializeSelectedGarageMember(overrideSelection: true, refreshGarageMembers: false))
				            .Forget();
			}
		}

		/// <summary>
		/// Updates the <see cref="Models.IGarageable"/> telemetry.
		/// </summary>
		/// <returns>The connected telemetry.</returns>
		/// <param name="garageable">The <see cref="Models.IGarageable"/> whose telemetry will be updated.</param>
		public async Task<IConnectedTelemetry> UpdateConnectedTelemetry(IGarageable garageable)
		{
			IConnectedTelemetry result = null;
			try
			{
				if (garageable == null)
					return result;

				switch (garageable)
				{
					case Vehicle vehicle:
						if (!string.IsNullOrEmpty(vehicle.Vin))
						{
							vehicle.DiagnosticCodes = await this.dTCService.GetDtcsAsync(vehicle.Vin);
						}
						result = await this.connectedVehicleHealthService.UpdateAndGetAsync(vehicle);
						break;
					case Generator generator:
						result = await equipmentTelemetryService.GetAsync<GeneratorTelemetry>(generator);
						generator.ApplyNewTelemetryValues(result);
						break;
					case Equipment equipment:
						result = await equipmentTelemetryService.GetAsync<GeneratorTelemetry>(equipment);
						equipment.ApplyNewTelemetryValues(result);
						break;
				}
			}
			catch (Exception ex)
			{
				this.Log().Error(ex, "Handled exception in GarageService.UpdateConnectedTelemetry");
			}

			return result;
		}

		/// <summary>
		/// Returns Warranty.NullWarranty, never null, when the member is not a vehicle, the trimmed
		/// VIN is not valid, or no warranty can be found. The VIN is validated after trimming, but
		/// the cache lookup uses vehicle.Vin as stored.
		/// </summary>
		public async Task<Warranty> GetVehicleWarranty(IGarageable garageMember)
		{
			var vehicle = garageMember as Vehicle;
			var vin = (vehicle?.Vin ?? string.Empty).Trim();
			if (vehicle == null || !vin.IsValidVin())
			{
				return Warranty.NullWarranty;
			}

			var warranty = await this.warrantyCache.Retrieve(vehicle.Vin);
			// On a cache miss the warranty is fetched from the service and cached; network
			// failures are ignored silently and other failures are logged, with NullWarranty
			// returned in both cases.
			if (warranty == null)
			{
				try
				{
					var warrantyResponseDto = await this.vinServiceClient.GetWarranty(garageMember, new CancellationTokenSource());
					if (warrantyResponseDto != null)
					{
						warranty = warrantyResponseDto.ConvertToWarranty();
						// A warranty that comes back without a VIN is given the vehicle's VIN
						// before it is stored.
						if (string.IsNullOrEmpty(warranty.Vin))
						{
							warranty.Vin = vehicle.Vin;
						}

						await this.warrantyCache.Store(warranty);
					}
				}
				catch (Exception ex)
				{
					if (ex.IsNetworkException() == false)
					{
						this.Log().Error(ex, "Could not get vehicle warranty information.");
					}
				}
			}

			return warranty ?? Warranty.NullWarranty;
		}

		/// <summary>
		/// Never returns null: a null repository result gives an empty collection.
		/// </summary>
		public async Task<IEnumerable<Vehicle>> GetVehicles()
		{
			var result = new ObservableCollection<Vehicle>();

			var garageVehicles = await this.vehicleRepository.GetAll();
			if (garageVehicles != null)
			{
				// Soft-deleted vehicles are excluded; the rest are ordered with connected vehicles
				// first, then those with VehicleData, then newest CreationDate. Example: A
				// (connected, old), B (no data, new), C (VehicleData only) gives A, C, B.
				result.AddRange(garageVehicles.Where(v => !v.IsSoftDeleted)
				                              .OrderByDescending(a => a.ConnectedVehicleData != null)
				                              .ThenByDescending(a => a.VehicleData != null)
				                              .ThenByDescending(a => a.CreationDate));
			}

			return result;
		}

		/// <summary>
		/// Reads only the in-memory list, never the repository; a vehicle is kept when it has
		/// connected data properties or VehicleData.
		/// </summary>
		public async Task<IEnumerable<Vehicle>> GetVehiclesWithLocationData()
		{
			var unfiltered = this.GarageMembers?.OfType<Vehicle>() ?? new ObservableCollection<Vehicle>();
			var filtered = unfiltered.Where(v => v.ConnectedDataProperties != null || v.VehicleData != null);
			return await Task.FromResult(filtered);
		}

		/// <summary>
		/// Errors from any step are logged and not rethrown. syncRecordsAndReminders is passed as
		/// syncAllItems, so by default only the vehicle itself is synchronized.
		/// </summary>
		public async Task UpsertVehicle(Vehicle vehicle, bool syncVehicles = true, bool syncRecordsAndReminders = false, bool setLastModifiedDate = true)
		{
			try
			{
				await this.vehicleRepository.Upsert(vehicle, setLastModifiedDate);

				//If Selected Garage Member is current vehicle.
				if (SelectedGarageMember?.Guid == vehicle?.Guid)
				{
					// The saved instance replaces the selected one when their Guids match, so the
					// selection holds the object that was just written.
					SelectedGarageMember = vehicle;
				}

				if (syncVehicles)
				{
					await SynchronizeVehicleItems(vehicle, syncRecordsAndReminders);
				}

				// The whole list is reloaded in the background, so GarageMembers and
				// OnGarageMembersChanged are raised on that background thread.
				threadHelper.InvokeOnBackgroundThread(async () =>
				{
					//Update locally.
					GarageMembers = await GetAllGarageMembers();
					this.OnGarageMembersChanged?.Invoke(this, GarageMembers);
				}).Forget();
			}
			catch (Exception ex)
			{
				this.Log().Error(ex, $"Error attempting to upsert vehicle '{vehicle.Vin}' ('{vehicle.Guid}').");
			}
		}

		/// <summary>
		/// The record is saved locally before returning; the sync runs later in the background, and
		/// this method does not wait for it.
		/// </summary>
		public async Task UpsertMaintenanceRecord(MaintenanceServiceRecord record)
		{
			await this.maintenanceRecordRepository.Upsert(record);

			threadHelper.InvokeOnBackgroundThread(() => this.synchronizer.Synchronize<MaintenanceServiceRecord>(record, SyncType.CVC))
			            .Forget();
		}

		public async Task<IEnumerable<MaintenanceServiceRecord>> GetAllRecordsForVehicle(Guid vehicleId)
		{
			// Loads every record and filters in memory, keeping those whose EquipmentId matches
			// the vehicle Guid.
			return (await this.maintenanceRecordRepository.GetAll()).Where(x => x.EquipmentId == vehicleId);
		}

		/// <summary>
		/// Deleted locally first; the remote delete and the following sync run in the background,
		/// in that order.
		/// </summary>
		public async Task DeleteMaintenanceRecord(MaintenanceServiceRecord maintenanceRecord)
		{
			await maintenanceRecordRepository.DeleteModel(maintenanceRecord);
			threadHelper.InvokeOnBackgroundThread(async () =>
			{
				await this.maintenanceRecordServiceClient.Delete(maintenanceRecord);
				await this.synchronizer.Synchronize<MaintenanceServiceRecord>(maintenanceRecord, SyncType.CVC); //this is really a delete
			}).Forget();
		}

		/// <inheritdoc />
		public Task SetSelectedGarageMember(IGarageable selectedGarageMember)
		{
			// isFromInitialize is false, so OnSelectedGarageMemberChanged is raised even when the
			// same member is selected again.
			return SetSelectedGarageMember(selectedGarageMember, false);
		}


		/// <summary>
		/// Gets the specified Vehicle by GUID.
		/// </summary>
		/// <returns>The vehicle by GUID.</returns>
		/// <param name="guid">GUID.</param>
		public Vehicle GetVehicleByGuid(Guid guid)
		{
			// Searches only the in-memory list; returns null when no vehicle has that Guid.
			return GarageMembers.OfType<Vehicle>().FirstOrDefault(v => v.Guid == guid);
		}

		/// <summary>
		/// Gets the specified vehicle by vin.
		/// </summary>
		/// <returns>The vehicle by vIN.</returns>
		/// <param name="vin">The Vehicle Identification Number for which to fetch the vehicle.</param>
		public async Task<Vehicle> GetVehicleByVIN(string vin)
		{
			// The list is reloaded only when it is empty. The VIN match ignores case, and vehicles
			// without a VIN are skipped.
			if (Is.NullOrEmpty(GarageMembers))
			{
				await RefreshGarageMembers();
			}

			return GarageMembers?.OfType<Vehicle>().FirstOrDefault(v => !string.IsNullOrEmpty(v.Vin) && v.Vin.Equals(vin, StringComparison.InvariantCultureIgnoreCase));
		}

		/// <summary>
		/// Deletes the garage member.
		/// </summary>
		/// <returns>A task which deletes the garage member specified.</returns>
		/// <param name="garageMember">Garage member.</param>
		public async Task DeleteGarageMember(IGarageable garageMember)
		{
			// Stopping runs in the background before deletion; for a vehicle it only logs an
			// informational message.
			this.threadHelper.InvokeOnBackgroundThread(() => this.StopWatchingGarageMember(garageMember))
			    .Forget();

			// Types other than Vehicle and Generator return here, with no synchronization and no
			// refresh.
			switch (garageMember)
			{
				case Vehicle vehicle:
					await this.DeleteVehicle(vehicle);
					break;
				case Generator generator:
				{
					// Only the stored Guid is cleared here; the selection is replaced later, when
					// RefreshGarageMembers finds the selected member missing and picks the first
					// SKU member.
					if (this.SelectedGarageMember?.GuidKey.Equals(garageMember.GuidKey) == true)
					{
						threadHelper.InvokeOnBackgroundThread(() =>
						            {
							            return this.userRepository.Upsert(u => u.SelectedVehicleGuid = null);
						            })
						            .Forget();
					}

					// remove the generator from the garage
					await this.equipmentService.DeleteEquipment<Generator>(generator);
				}

					break;
				default:
					return;
			}

			// Synchronization runs before the refresh, so the reloaded list is read after the
			// synced changes are in the repositories.
			await this.SynchronizeGarageMembers();
			await this.RefreshGarageMembers();
		}

		public async Task SynchronizeMaintenanceRecords()
		{
			await this.synchronizer.Synchronize<MaintenanceServiceRecord>(SyncType.CVC);
		}

		/// <summary>
		/// Returns null, not an empty list, when no member is given.
		/// </summary>
		public async Task<List<MaintenanceServiceRecord>> GetMaintenanceRecordsForSelectedVehicle(IGarageable selectedMember)
		{
			if (selectedMember == null)
			{
				return null;
			}

			return await this.maintenanceRecordRepository.GetRecordsByVehicleId(selectedMember.Guid);
		}

		/// <summary>
		/// A null vehicle synchronizes all vehicles; otherwise only that one. With syncAllItems,
		/// maintenance records, reminders and geofences follow. The collection-changed message is
		/// published after each successful run; if a sync throws, the exception reaches the caller
		/// and nothing is published.
		/// </summary>
		public async Task SynchronizeVehicleItems(Vehicle vehicle = null, bool syncAllItems = true)
		{
			if (vehicle == null)
			{
				await this.synchronizer.Synchronize<Vehicle>(SyncType.CVC);
			}
			else
			{
				await this.synchronizer.Synchronize<Vehicle>(vehicle, SyncType.CVC);
			}

			if (syncAllItems)
			{
				await this.synchronizer.Synchronize<MaintenanceServiceRecord>(SyncType.CVC);
				await this.synchronizer.Synchronize<MaintenanceReminder>(SyncType.CVC);
				await this.synchronizer.Synchronize<Geofence>(SyncType.CVC);
			}

			this.eventHub.Publish(new VehicleCollectionChangedMessage());
		}

		public async Task DeleteMaintenanceReminder(MaintenanceReminder maintenanceReminder)
		{
			// The reminder is marked with DeletionDate in local time and updated, not removed,
			// before it is synchronized in the background.
			maintenanceReminder.DeletionDate = DateTime.Now;

			await this.maintenanceReminderRepository.Update(maintenanceReminder);

			threadHelper.InvokeOnBackgroundThread(() => this.synchronizer.Synchronize<MaintenanceReminder>(maintenanceReminder, SyncType.CVC))
			            .Forget();
		}

		/// <summary>
		/// Cached categories are used until the cache reports they have expired; the service is
		/// called only on expiry or when nothing is cached. A failed or null fetch keeps the cached
		/// value, and an empty list is returned when there is nothing at all.
		/// </summary>
		public async Task<List<MaintenanceVehicleCategory>> GetAllMaintenanceVehicleCategory()
		{
			var categories = await maintenanceVehicleCategoriesCache.Retrieve<MaintenanceVehicleCategory>();
			if (categories != null)
			{
				if (await maintenanceVehicleCategoriesCache.HasPassed<MaintenanceVehicleCategory>())
				{
					try
					{
						var vehicleCategories = await maintenanceRecordServiceClient.GetMaintenanceVehicleCategories();
						if (vehicleCategories != null)
						{
							categories = vehicleCategories;
							await maintenanceVehicleCategoriesCache.Store(categories);
						}
					}
					catch (Exception ex)
					{
						if (ex.IsNetworkException() == false)
						{
							this.Log().Error(ex, "Could not get maintenance vehicle categories.");
						}
					}
				}
			}
			else
			{
				try
				{
					var vehicleCategories = await maintenanceRecordServiceClient.GetMaintenanceVehicleCategories();
					if (vehicleCategories != null)
					{
						categories = vehicleCategories;
						await maintenanceVehicleCategoriesCache.Store(categories);
					}
				}
				catch (Exception ex)
				{
					if (ex.IsNetworkException() == false)
					{
						this.Log().Error(ex, "Could not get maintenance vehicle categories.");
					}
				}
			}

			return categories ?? new List<MaintenanceVehicleCategory>();
		}

		/// <summary>
		/// Same cache-then-service rule as the vehicle categories, applied to provider types.
		/// </summary>
		public async Task<List<MaintenanceProviderType>> GetAllMaintenanceProviderTypes()
		{
			var providerTypes = await maintenanceVehicleCategoriesCache.Retrieve<MaintenanceProviderType>();
			if (providerTypes != null)
			{
				if (await maintenanceVehicleCategoriesCache.HasPassed<MaintenanceProviderType>())
				{
					try
					{
						var types = await maintenanceRecordServiceClient.GetMaintenanceProviderTypes();
						if (types != null)
						{
							providerTypes = types;
							await maintenanceVehicleCategoriesCache.Store(providerTypes);
						}
					}
					catch (Exception ex)
					{
						if (ex.IsNetworkException() == false)
						{
							this.Log().Error(ex, "Could not get maintenance provider types.");
						}
					}
				}
			}
			else
			{
				try
				{
					var types = await maintenanceRecordServiceClient.GetMaintenanceProviderTypes();
					if (types != null)
					{
						providerTypes = types;
						await maintenanceVehicleCategoriesCache.Store(providerTypes);
					}
				}
				catch (Exception ex)
				{
					if (ex.IsNetworkException() == false)
					{
						this.Log().Error(ex, "Could not get maintenance provider types.");
					}
				}
			}

			return providerTypes ?? new List<MaintenanceProviderType>();
		}


		/// <summary>
		/// Same cache-then-service rule, applied to service categories; expiry is checked on
		/// MaintenanceServiceType.
		/// </summary>
		public async Task<List<MaintenanceServiceCategory>> GetAllMaintenanceServices()
		{
			var serviceTypes = await maintenanceVehicleCategoriesCache.Retrieve<MaintenanceServiceCategory>();
			if (serviceTypes != null)
			{
				if (await maintenanceVehicleCategoriesCache.HasPassed<MaintenanceServiceType>())
				{
					try
					{
						var types = await maintenanceRecordServiceClient.GetMaintenanceServiceTypes();
						if (types != null)
						{
							serviceTypes = types;
							await maintenanceVehicleCategoriesCache.Store(serviceTypes);
						}
					}
					catch (Exception ex)
					{
						if (ex.IsNetworkException() == false)
						{
							this.Log().Error(ex, "Could not get maintenance service types.");
						}
					}
				}
			}
			else
			{
				try
				{
					var types = await maintenanceRecordServiceClient.GetMaintenanceServiceTypes();
					if (types != null)
					{
						serviceTypes = types;
						await maintenanceVehicleCategoriesCache.Store(serviceTypes);
					}
				}
				catch (Exception ex)
				{
					if (ex.IsNetworkException() == false)
					{
						this.Log().Error(ex, "Could not get maintenance service types.");
					}
				}
			}

			return serviceTypes ?? new List<MaintenanceServiceCategory>();
		}

		/// <summary>
		/// The fetch is skipped only when a health set exists and was modified less than 30 days
		/// ago, compared by date without time. Example: modified 29 days ago is skipped, while 30
		/// or 31 days ago refreshes. With no member, no connected data or no health set, the fetch
		/// always runs.
		/// </summary>
		public async Task UpdateGarageMemberHealthSet(IGarageable garageable)
		{
			if (garageable?.ConnectedDataProperties?.ModelHealthSet != null)
			{
				var shouldRefreshHealthSet = false;
				var lastModifiedDate = garageable.ConnectedDataProperties.ModelHealthSet.LastModifiedDate;
				if (lastModifiedDate == null || lastModifiedDate.Value.Date <= DateTime.UtcNow.Subtract(TimeSpan.FromDays(30)).Date)
				{
					shouldRefreshHealthSet = true;
				}

				if (!shouldRefreshHealthSet)
				{
					return;
				}
			}

			try
			{
				await this.modelHealthSpecificationsServiceClient.GetAsync(garageable);
			}
			catch (Exception ex)
			{
				// Network failures are ignored; other failures are logged as warnings, and the
				// method never throws.
				if (ex.IsNetworkException() == false)
				{
					this.Log().Warn(ex, "Failed to retrieve garageable ModelHealthSet");
				}
			}
		}

		/// <summary>
		/// Only generators can be toggled; for other members, or when no Bluetooth power service is
		/// registered, a warning is logged and nothing happens.
		/// </summary>
		public async Task ToggleGarageMemberPower(IGarageable garageMember)
		{
			if (garageMember is Generator generator)
			{
				var service = FindBluetoothLEService<IPowerGeneratorService>(generator);
				if (service != null)
				{
					await service.ToggleGeneratorPower(generator);
				}
				else
					this.Log().Warn("The implementation of the IPowerGeneratorService interface could not be found.");
			}
			else
				this.Log().Warn($"The garage member specified, {garageMember}, cannot be watched.");
		}

		/// <summary>
		/// GetVehicleByVIN may reload the garage list first. The policy is changed and pushed only
		/// for a vehicle that already has connected data; otherwise nothing happens.
		/// </summary>
		public async Task UpdateVehiclePolicy(string vin, RoleService.Contracts.VehiclePolicyContract vehiclePolicy)
		{
			var vehicle = await this.GetVehicleByVIN(vin);
			if (vehicle != null && vehicle.ConnectedVehicleData != null)
			{
				vehicle.ConnectedVehicleData.VehiclePolicy = vehiclePolicy;
				await this.connectedVehicleSecuritySettingsService.UpdateAndGetAsync(vehicle, false);
			}
		}

		#region Helper methods

		/// <summary>
		/// CallerMemberName fills in the calling property's name when none is given.
		/// </summary>
		void RaisePropertyChanged([CallerMemberName] string propertyName = null)
		{
			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Handles three cases. If the Guids match, nothing changes and the event is raised only
		/// outside initialization. If the selection is cleared, the old member stops being watched.
		/// If it differs, the new member is announced, its data is refreshed and watching starts.
		/// In every case that changes the selection, the finally block writes the new Guid to the
		/// user record.
		/// </summary>
		protected async Task SetSelectedGarageMember(IGarageable selectedGarageMember, bool isFromInitialize)
		{
			var currentSelectedGarageMember = this.SelectedGarageMember;
			bool userUpdateRequired = false;
			try
			{
				// same vehicle or both null, nothing to update
				if (selectedGarageMember?.Guid == currentSelectedGarageMember?.Guid)
				{    
					if (!isFromInitialize)
                    {
                        OnSelectedGarageMemberChanged?.Invoke(this, this.SelectedGarageMember);                        
					}
					return;
				}

				// we need to clear both the current garage member AND the user record (since an unset garage member is being requested)
				if (selectedGarageMember == null && currentSelectedGarageMember != null)
				{
					// Stop requesting telemetry for current garage member
					threadHelper.InvokeOnBackgroundThread(() => this.StopWatchingGarageMember(currentSelectedGarageMember))
					            .Forget();
					this.SelectedGarageMember = null;
					this.OnSelectedGarageMemberChanged?.Invoke(this, this.SelectedGarageMember);
					this.eventHub.Publish(new SelectedVehicleChangedMessage(this.SelectedGarageMember));

					userUpdateRequired = true;
					// Returning here still runs the finally block, so the stored selection is
					// cleared.
					return;
				}

				// vehicles aren't the same, update everything
				if (selectedGarageMember?.Guid != currentSelectedGarageMember?.Guid)
				{
					if (currentSelectedGarageMember != null)
					{
						// Stop requesting telemetry for current garage member
						threadHelper.InvokeOnBackgroundThread(() => this.StopWatchingGarageMember(currentSelectedGarageMember))
						            .Forget();
					}

					this.SelectedGarageMember = selectedGarageMember;
					OnSelectedGarageMemberChanged?.Invoke(this, this.SelectedGarageMember);
					eventHub.Publish(new SelectedVehicleChangedMessage(this.SelectedGarageMember));

					userUpdateRequired = true;
				}

				// Remote data is refreshed only for a signed-in user, and the update is not
				// awaited.
				if (this.authStateService.CurrentState == AuthenticationState.Authenticated)
				{
					this.UpdateSelectedGarageMemberData().Forget();
				}

				threadHelper.InvokeOnBackgroundThread(async () =>
				            {
					            // Contains uses the members' own equality, so a selected instance
					            // missing from the list triggers a reload, except during
					            // initialization, which loads the list itself.
					            if (!isFromInitialize && !GarageMembers.Contains(SelectedGarageMember))
					            {
						            await RefreshGarageMembers();
					            }

					            // Start requesting telemetry for selected garage member
					            await this.StartWatchingGarageMember(SelectedGarageMember);
				            })
				            .Forget();
			}
			finally
			{
				if (userUpdateRequired)
				{
					// The user is read and compared first, and the background upsert runs only
					// when the stored Guid actually differs, so reselecting does not cause a
					// write.
					var user = await this.userRepository.Get();
					Guid? garageMemberId = selectedGarageMember == null ? (Guid?)null : selectedGarageMember.Guid;
					if (user != null && user.SelectedVehicleGuid != garageMemberId)
					{
						threadHelper.InvokeOnBackgroundThread(() =>
						            {
							            return this.userRepository.Upsert(u => u.SelectedVehicleGuid = garageMemberId);
						            })
						            .Forget();
					}
				}
			}
		}

		/// <summary>
		/// Runs under the mutex. Signed out, it clears everything. When a member is already
		/// selected and overrideSelection is false, it only re-raises events. Otherwise it loads
		/// the user (and, when asked, the list), restores the stored selection, falls back to the
		/// first SKU member, and retries while the list stays empty.
		/// </summary>
		protected async Task InitializeSelectedGarageMember(bool overrideSelection = false, bool refreshGarageMembers = true)
		{
			bool isLocked = false;
			try
			{
				isLocked = await this.initializeMutex.WaitAsync();

				var initializedUser = this.authStateService.CurrentState == AuthenticationState.Authenticated;

				if (!initializedUser)
				{
					// isFromInitialize suppresses the event when the selection is already null;
					// both events are raised below only after the first initialization has
					// finished.
					await this.SetSelectedGarageMember(null, true);
					this.GarageMembers = new List<IGarageable>();
					if (isInitialized)
					{
						this.OnSelectedGarageMemberChanged?.Invoke(this, this.SelectedGarageMember);
						this.OnGarageMembersChanged?.Invoke(this, this.GarageMembers);
					}

					return;
				}

				if (initializedUser && this.SelectedGarageMember != null && !overrideSelection)
				{
					this.OnGarageMembersChanged?.Invoke(this, this.GarageMembers);
					this.OnSelectedGarageMemberChanged?.Invoke(this, this.SelectedGarageMember);
					return;
				}

				var user = await this.userRepository.Get();
				if (refreshGarageMembers)
				{
					var garageMembers = await GetAllGarageMembers();
					this.GarageMembers = garageMembers;
				}

				if (user != null && user.SelectedVehicleGuid.HasValue && this.GarageMembers != null && this.GarageMembers.Any())
				{
					var desiredSelectedVehicle = this.GarageMembers
						.FirstOrDefault(a => a.Guid.Equals(user.SelectedVehicleGuid.Value));
					if (desiredSelectedVehicle != null)
					{
						// The stored selection is restored only when that Guid is still in the
						// list; otherwise the current selection, possibly null, is kept.
						await this.SetSelectedGarageMember(desiredSelectedVehicle, true);
					}
				}

				if (this.GarageMembers != null && this.GarageMembers.Any() && this.SelectedGarageMember == null)
				{
					// If every member is off-brand this is null; with nothing currently selected,
					// SetSelectedGarageMember then sees equal Guids and does nothing.
					var firstSkuVehicle = this.SkuGarageMembers.FirstOrDefault();
					await this.SetSelectedGarageMember(firstSkuVehicle, true);
				}
				else if (this.GarageMembers != null && !this.GarageMembers.Any() && this.authStateService.CurrentState == AuthenticationState.Authenticated)
				{
					const int attemptDelayInMilliseconds = SynchronizeVehicleAttemptDelayInMilliseconds;
					const int maxAttempts = SynchronizeVehicleMaxAttempts;

					// Attempts 0 through 5 make up to six fetches, each empty result followed by a
					// 1000 ms wait. When a retry does find members, this pass leaves the selection
					// as it is and only raises the events below.
					for (int attempt = 0; attempt <= maxAttempts; attempt++)
					{
						this.GarageMembers = await this.GetAllGarageMembers();
						if (this.GarageMembers != null && this.GarageMembers.Any())
							break;

						await Task.Delay(attemptDelayInMilliseconds);
					}
				}

				// For an empty list the list event is raised, and the selection event is raised
				// either directly or through the public overload, which raises it when clearing a
				// member.
				if (this.GarageMembers != null && this.GarageMembers.Any() == false)
				{
					this.OnGarageMembersChanged?.Invoke(this, this.GarageMembers);
					if (this.SelectedGarageMember == null)
						this.OnSelectedGarageMemberChanged?.Invoke(this, this.SelectedGarageMember);
					else
						await this.SetSelectedGarageMember(null);
				}
				else
				{
					this.OnGarageMembersChanged?.Invoke(this, this.GarageMembers);
					this.OnSelectedGarageMemberChanged?.Invoke(this, this.SelectedGarageMember);
				}
			}
			catch (SafeMutexDeadlockException deadlockEx)
			{
				// The deadlock is only written to the console; the finally block still marks the
				// service initialized.
				Console.WriteLine($"[SafeMutex] Deadlock encountered initializing selected garage member; exiting.  {deadlockEx}");
			}
			finally
			{
				// Set through the field, so PropertyChanged for IsInitialized is raised after
				// every run, even when the value was already true.
				this.isInitialized = true;
				this.RaisePropertyChanged(nameof(this.IsInitialized));
				if (isLocked)
					this.initializeMutex.Release();
			}
		}

		/// <summary>
		/// Does nothing when no network call can be made. SelectedGarageMember is read again at
		/// each step, so a selection change during the awaits makes the later steps act on the new
		/// member.
		/// </summary>
		async Task UpdateSelectedGarageMemberData()
		{
			if (this.networkConnectivityService.CanMakeNetworkCall() == false)
			{
				return;
			}

			await this.UpdateGarageMemberHealthSet(SelectedGarageMember);
			await this.UpdateConnectedTelemetry(SelectedGarageMember);
			await this.UpdateGarageMemberFeatures(SelectedGarageMember);
			if (SelectedGarageMember is Vehicle vehicle)
			{
				// Security settings, gauge permissions and privacy settings need a VIN; vehicle
				// data is refreshed and the vehicle saved even without one.
				if (!string.IsNullOrEmpty(vehicle.Vin))
				{
					await this.connectedVehicleSecuritySettingsService.UpdateAndGetAsync(vehicle, false);

					vehicle.GaugeConfigurationPermission = await GetGaugeConfigPermissionsByKeys(vehicle, false);

					if (featureService.IsOwnerControlsEnabled())
					{
						vehicle.PrivacySettings = await vehiclePrivacySettingsService.Get(vehicle);
					}
				}

				await this.UpdateVehicleData(vehicle);

				await vehicleRepository.Update(vehicle);
			}
			else if (SelectedGarageMember is Generator generator)
			{
				await this.equipmentService.UpdateEquipment<Generator>(generator);
			}
			else if (SelectedGarageMember != null)
			{
				this.Log().Warn($"SelectedGarageMember ({SelectedGarageMember}) is not supported.  Data will not be updated.");
			}
		}

		/// <summary>
		/// Features are fetched once and kept on the member; later calls return early while
		/// FCSModelPlatform is set. Failures are logged and swallowed.
		/// </summary>
		async Task UpdateGarageMemberFeatures(IGarageable equipment)
		{
			if (equipment == null)
			{
				return;
			}
			try
			{
				if (equipment.FCSModelPlatform == null)
				{
					equipment.FCSModelPlatform = await this.fcsService.GetFeaturesByModelID(equipment.ModelId);
				}
			}
			catch (Exception ex)
			{
				this.Log().Error(ex, $"Error retrieving FCS info for '{equipment?.ModelId}'.");
			}
		}

		/// <summary>
		/// Runs only for a signed-in user. It refreshes vehicle data, and connected data and
		/// location when eligible, then attaches the maintenance schedule and records and saves the
		/// vehicle.
		/// </summary>
		async Task UpdateVehicleData(Vehicle vehicle)
		{
			if (vehicle == null || this.authStateService.CurrentState != AuthenticationState.Authenticated)
			{
				return;
			}

			try
			{
				vehicle.VehicleData = await vehicleDataService.Update(vehicle.Guid);
				// Location is polled when connectivity is unknown (null) or when the vehicle is
				// connected and set to poll; a vehicle marked as not connected skips this block.
				if (vehicle.IsConnectedEquipment == null || (vehicle.IsConnectedEquipment == true && vehicle.ShouldPollForLocation))
				{
					if (vehicle.ConnectedVehicleData == null)
					{
						// A missing connected-data object is created empty and its health set is
						// fetched right away, because the new object has no ModelHealthSet.
						vehicle.ConnectedVehicleData = new ConnectedVehicleData();
						await this.UpdateGarageMemberHealthSet(vehicle);
					}

					if (featureService.IsConnectedVehicleLocationEnabled())
					{
						await this.connectedVehicleLocationService.UpdateAndGetAsync(vehicle);
					}
				}

				vehicle.MaintenanceSchedule = await this.maintenanceService.GetMaintenanceScheduleAsync(vehicle, false);
				((IGarageable)vehicle).MaintenanceRecords =
					new ObservableCollection<MaintenanceServiceRecord>(
						await maintenanceRecordRepository.GetRecordsByVehicleId(vehicle.Guid));

				await this.vehicleRepository.Update(vehicle);
			}
			catch (UserUnauthorizedException)
			{
			}
			catch (Exception ex)
			{
				if (ex.IsNetworkException() == false)
				{
					this.Log().Error(ex, "Failed to update vehicle data.");
				}
			}
		}

		/// <summary>
		/// Deletes the vehicle, then its maintenance records matched by EquipmentId, then its
		/// reminders matched by VehicleId. If a step throws, it is logged and the later deletions
		/// are not attempted.
		/// </summary>
		async Task DeleteVehicle(Vehicle vehicle)
		{
			try
			{
				//User selected garage members need to be moved to another vehicle.
				if (this.SelectedGarageMember?.GuidKey.Equals(vehicle.GuidKey) == true)
				{
					threadHelper.InvokeOnBackgroundThread(() =>
					            {
						            return this.userRepository.Upsert(u => u.SelectedVehicleGuid = null);
					            })
					            .Forget();
				}

				await this.vehicleRepository.Delete(vehicle.GuidKey, true);

				var maintenanceRecords = await this.GetAllRecordsForVehicle(vehicle.Guid);
				if (maintenanceRecords != null)
				{
					foreach (var maintenanceRecord in maintenanceRecords)
					{
						await maintenanceRecordRepository.Delete(maintenanceRecord.GuidKey, true);
					}
				}

				IEnumerable<MaintenanceReminder> maintenanceReminders =
					(await this.maintenanceReminderRepository.GetAll()).Where(x => x.VehicleId == vehicle.GuidKey);

				foreach (MaintenanceReminder maintenanceReminder in maintenanceReminders)
				{
					await this.maintenanceReminderRepository.Delete(maintenanceReminder.GuidKey, true);
				}
			}
			catch (Exception ex)
			{
				this.Log().Error(ex, $"Failed to delete vehicle '{vehicle.GuidKey}' and/or its associated records from garage.");
			}
		}

		/// <summary>
		/// Passing null synchronizes all vehicles together with their records, reminders and
		/// geofences, and equipment is synchronized afterwards.
		/// </summary>
		async Task SynchronizeGarageMembers()
		{
			await this.SynchronizeVehicleItems(null);

			await this.synchronizer.Synchronize<Equipment>(SyncType.CVC);
		}

		/// <summary>
		/// Only one permission key is checked, so the result holds either that key or nothing.
		/// </summary>
		async Task<List<string>> GetGaugeConfigPermissionsByKeys(Vehicle vehicle, bool useCachedPolicy)
		{
			var permissions = new List<string>();
			if (await this.rolesService.HasPermissionAsync(vehicle.Vin, "view_vehicle_diagnostic", useCachedPolicy))
			{
				permissions.Add("view_vehicle_diagnostic");
			}

			return permissions;
		}

		/// <summary>
		/// Only generators are watched: a missing health set is fetched first, then Bluetooth
		/// telemetry reading starts. Failures are logged, and other members, including null, only
		/// log a warning.
		/// </summary>
		async Task StartWatchingGarageMember(IGarageable garageMember)
		{
			if (garageMember is Generator generator)
			{
				try
				{
					if (generator.ConnectedGeneratorData.ModelHealthSet == null)
					{
						await this.UpdateGarageMemberHealthSet(garageMember);
					}


					var service = FindBluetoothLEService<IPowerGeneratorService>(generator);
					if (service != null)
					{
						await service.StartReadingTelemetryUpdates(generator);
					}
					else
						this.Log().Warn("The implementation of the IPowerGeneratorService interface could not be found.");
				}
				catch (Exception ex)
				{
					this.Log().Error(ex, $"Failed to start watching garage member '{garageMember.Guid}'.");
				}
			}
			else
				this.Log().Warn($"The garage member specified, {garageMember?.Guid}, cannot be watched.");
		}

		/// <summary>
		/// A generator is disconnected through its Bluetooth service; other non-null members only
		/// log an informational message, and null is ignored.
		/// </summary>
		async Task StopWatchingGarageMember(IGarageable garageMember)
		{
			if (garageMember is Generator generator)
			{
				var service = FindBluetoothLEService<IPowerGeneratorService>(generator);
				if (service != null)
				{
					await service.DisconnectDevice(generator);
				}
				else
					this.Log().Warn("The implementation of the IPowerGeneratorService interface could not be found.");
			}
			else if (garageMember != null)
				this.Log().Info($"The garage member specified, {garageMember.Guid}, does not support bluetooth connectivity (and cannot be watched).");
		}

		/// <summary>
		/// Returns default(T), which is null for interface types, when the equipment has no
		/// Bluetooth device identifier or no services are registered. Otherwise it returns the
		/// first registered service of type T, which is not chosen by device identifier.
		/// </summary>
		T FindBluetoothLEService<T>(IBluetoothLEEnabled equipment)
			where T : IBluetoothLEService
		{
			if (equipment == null || string.IsNullOrEmpty(equipment.BleDeviceIdentifier))
			{
				this.Log().Error($"Equipment must support BluetoothLE - no device identifier specified.");
				return default(T);
			}

			if (this.bluetoothLEServices == null || this.bluetoothLEServices.Count() <= 0)
			{
				this.Log().Error($"BluetoothLE service for equipment identifier '{equipment.BleDeviceIdentifier}' could not be found.");
				return default(T);
			}

			return bluetoothLEServices.OfType<T>().FirstOrDefault();
		}

		#endregion
	}
}
