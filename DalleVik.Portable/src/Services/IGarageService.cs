using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using RoleService.Contracts;

namespace DalleVik.Portable.Services
{
    ///<summary>
    /// Service to readily provide data a user has configured (e.g. multi-vehicles)
    /// Somewhat analogous to Entity, but much more user driven versus map driven.
    /// Anyone wishing to use this service, needs to respect its usage and not cause runtime exceptions
    /// Invoke Task listings in a sequential manner per install instructions on properties and methods
    ///</summary>
    public interface IGarageService
    {
        /// <summary>
        /// Gets the currently selected garage model that is to be used.
        /// </summary>
        /// <value>The garage model.</value>
        IGarageable SelectedGarageMember { get; }

        /// <summary>
        /// Raised with the newly selected member, which can be null when no vehicle is known.
        /// </summary>
        event EventHandler<IGarageable> OnSelectedGarageMemberChanged;
        /// <summary>
        /// Raised with the full new set of members whenever the garage list changes.
        /// </summary>
        event EventHandler<IEnumerable<IGarageable>> OnGarageMembersChanged;

        /// <summary>
        /// Gets the garage models available to the user.  Do not await the
        /// web-service, but instead read the results immediately to provide a
        /// sparse set of data that does not include most relevant data, such as location
        /// and captured settings.  
        /// </summary>
        /// <value>The available garage models.</value>
        IEnumerable<IGarageable> GarageMembers { get; }

        /// <summary>
        /// Returns all the SKU garage members with all the relevant data captured from the cloud/local
        /// </summary>
        /// <value>The garage SKU garage models.</value>
        IEnumerable<IGarageable> SkuGarageMembers { get; }

        /// <summary>
        /// Returns all the Off Brand garage members with all the relevant data captured from the cloud/local
        /// </summary>
        /// <value>The garage SKU garage models.</value>
        IEnumerable<IGarageable> OffBrandGarageMembers { get; }

        /// <summary>
        /// Determines if the local service has been configured on this device
        /// </summary>
        /// <value><c>true</c> if this instance is initialized; otherwise, <c>false</c>.</value>
        bool IsInitialized { get; }

        /// <summary>
        /// Downloads the All the garage members associated to the Do not
        /// await the web-service, but instead read the results immediately to
        /// provide a sparse set of data that does not include most relevant
        /// data, such as location and captured settings. /// a user has
        /// Note: This service is the Main Data source for all the vehicles linked to an account. 
        /// SKU and Off Brand Touch services refer to the main service for pulling all the data 
        /// </summary>
        /// <returns>The garage Model list.</returns>
        Task<IEnumerable<IGarageable>> GetAllGarageMembers();

        /// <summary>
        /// Refreshes the Garage Models from the local store and updates garage member properties
        /// API
        /// 1) Call to get all the garage members
        /// 2) Performs a local based refresh of all garage members
        /// </summary>
        Task RefreshGarageMembers();

        /// <summary>
        /// Updates the garage model with the latest connected telemetry data.
        /// </summary>
        /// <returns>The garage model.</returns>
        Task<IConnectedTelemetry> UpdateConnectedTelemetry(IGarageable garageable);

        /// <summary>
        /// Gets a listing of the local known vehicles.  Guaranteed, but might not have the latest data compared to a cloud (service) request
        /// </summary>
        /// <returns>The vehicles.</returns>
        Task<IEnumerable<Vehicle>> GetVehicles();

        /// <summary>
        /// Upserts the maintenance record.
        /// </summary>
        /// <returns>The maintenance record.</returns>
        /// <param name="record">Record.</param>
        Task UpsertMaintenanceRecord(MaintenanceServiceRecord record);

        /// <summary>
        /// Retrieves vehicle warranty info
        /// </summary>
        /// <param name="garageMember"></param>
        Task<Warranty?> GetVehicleWarranty(IGarageable garageMember);

        /// <summary>
        /// Gets the vehicle based on its local guid.  Note, this isn't the true vin given to the vehicle (e.g. WAVEPROD123000).  If you 
        /// need to update the vehicle from the web-service prior, do this first
        /// </summary>
        /// <returns>The vehicle by GU.</returns>
        Vehicle GetVehicleByGuid(Guid guid);

        /// <summary>
        /// Looks up a vehicle by its true VIN, not the local guid; returns null when none matches.
        /// </summary>
        Task<Vehicle?> GetVehicleByVIN(string vin);
        /// <summary>
        /// Sets the selected garage model.  Will trigger the various event hooks to notify any listeners.
        /// Can be <c>null</c> if there are no available vehicles known.
        /// </summary>
        /// <param name="selectedVehicle">Garage model.</param>
        Task SetSelectedGarageMember(IGarageable selectedVehicle);

        /// <summary>
        /// Upserts the vehicle (e.g. Updates the local vehicle record)
        /// </summary>
        /// <param name="vehicle">Vehicle.</param>
        Task UpsertVehicle(Vehicle vehicle, bool syncItems = true, bool syncRecordsAndReminders = false, bool setLastModifiedDate = true);

        /// <summary>
        /// Deletes the garage member.
        /// </summary>
        /// <param name="garageMember">Garage member.</param>
        Task DeleteGarageMember(IGarageable garageMember);

        /// <summary>
        /// Pushes vehicle items for one vehicle or, when null, for all vehicles; syncAllItems
        /// limits or widens what is sent.
        /// </summary>
        Task SynchronizeVehicleItems(Vehicle? vehicle = null, bool syncAllItems = true);

        /// <summary>
        /// Deletes the maintenance reminder
        /// </summary>
        /// <returns>The maintenance reminder.</returns>
        /// <param name="maintenanceReminder">Maintenance reminder.</param>
        Task DeleteMaintenanceReminder(MaintenanceReminder maintenanceReminder);

        /// <summary>
        /// Deletes record locally and then (if required) makes a cloud call to do the same
        /// </summary>
        /// <returns>The maintenance record.</returns>
        /// <param name="maintenanceRecord">Maintenance record.</param>
        Task DeleteMaintenanceRecord(MaintenanceServiceRecord maintenanceRecord);
        /// <summary>
        /// Brings local maintenance records in step with the cloud.
        /// </summary>
        Task SynchronizeMaintenanceRecords();
        /// <summary>
        /// Gets the maintenance records for the selected vehicle.
        /// </summary>
        /// <returns>The maintenance records for selected vehicle.</returns>
        /// <param name="selectedMember">Selected member.</param>
        Task<List<MaintenanceServiceRecord>> GetMaintenanceRecordsForSelectedVehicle(IGarageable selectedMember);
        /// <summary>
        /// Only vehicles that carry location data are returned.
        /// </summary>
        Task<IEnumerable<Vehicle>> GetVehiclesWithLocationData();
        /// <summary>
        /// Lookup lists for maintenance entry forms.
        /// </summary>
        Task<List<MaintenanceVehicleCategory>> GetAllMaintenanceVehicleCategory();
        Task<List<MaintenanceProviderType>> GetAllMaintenanceProviderTypes();
        Task<List<MaintenanceServiceCategory>> GetAllMaintenanceServices();
        /// <summary>
        /// Recomputes the health values stored on the member.
        /// </summary>
        Task UpdateGarageMemberHealthSet(IGarageable garageable);
        /// <summary>
        /// Switches the power state of the member, so calling it twice restores the first state.
        /// </summary>
        Task ToggleGarageMemberPower(IGarageable garageable);
        /// <summary>
        /// Replaces the policy of the vehicle with the given VIN.
        /// </summary>
        Task UpdateVehiclePolicy(string vin, VehiclePolicyContract vehiclePolicy);
    }
}
