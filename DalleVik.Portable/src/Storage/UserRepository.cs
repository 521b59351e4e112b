/*
 * Stores a single User, with its vehicles and their maintenance records, in an Akavache blob cache
 * through the SingletonRepository base, and edits that graph by Guid. Reads through Get hide
 * soft-deleted vehicles and records unless includeDeletedChildren is true. Each write finds the
 * vehicle, and for records the record too, by Guid in the unfiltered graph. It then hands the base
 * Upsert a lambda that adds, replaces or removes at that position and stamps creation and
 * modification dates. Deletes are soft by default: they stamp DeletionDate and save through the
 * upsert methods, and DeleteVehicle also clears the selected vehicle in ConfigurationRepository
 * once no active vehicle remains.
 */
using Akavache;
using Newtonsoft.Json;
using DalleVik.Portable.Models;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace DalleVik.Portable.Storage
{
    public class UserRepository : SingletonRepository<User>, ISingletonRepository<User>
    {
        /// <summary>
        /// Used only by DeleteVehicle, to clear SelectedVehicleGuid when the last active vehicle is
        /// gone.
        /// </summary>
        private ConfigurationRepository configurationRepository;

        public UserRepository(IBlobCache blobCache, ConfigurationRepository configurationRepository) : base(blobCache)
        {
            this.configurationRepository = configurationRepository;
        }

        public override async Task<User> Get(bool includeDeletedChildren = false)
        {
            var user = await base.Get(includeDeletedChildren).ConfigureAwait(false);
            // With includeDeletedChildren true, or with no stored user, the result passes through
            // unfiltered.
            if (user != null && !includeDeletedChildren)
            {
                // only display records that haven't been deleted
                user.Vehicles = new ObservableCollection<Vehicle>(user.Vehicles.Where(v => !v.IsSoftDeleted));
                foreach (var curVehicle in user.Vehicles)
                {
                    // Each vehicle's records get the same filter. Because the collections are
                    // replaced, indices in this view can differ from the stored lists, which is
                    // why the write methods read with Get(true).
                    curVehicle.MaintenanceRecords = new ObservableCollection<MaintenanceRecord>(curVehicle.MaintenanceRecords.Where(v => !v.IsSoftDeleted));
                }
            }

            return user;
        }

        /// <summary>
        /// Here the vehicle lookup runs inside the Upsert lambda, against the user that Upsert
        /// supplies. The other write methods look the vehicle up on a Get(true) read first.
        /// </summary>
        public async Task UpsertVehicle(Vehicle vehicle, bool skipLastModifiedDateUpdate = false)
        {
            await this.Upsert(userToUpdate =>
            {
                // SingleOrDefault throws if two vehicles share the Guid. With no match it yields
                // null, IndexOf returns -1 and the add branch is taken.
                var existingVehicle = userToUpdate.Vehicles.SingleOrDefault(v => v.Guid == vehicle.Guid);
                var vehicleIndex = userToUpdate.Vehicles.IndexOf(existingVehicle);

                if (vehicleIndex != -1)
                {
                    // update existing vehicle
                    if (!skipLastModifiedDateUpdate)
                    {
                        vehicle.LastModifiedDate = DateTime.Now;
                    }
                    // The whole passed object replaces the stored one, so its own CreationDate and
                    // MaintenanceRecords are what get saved.
                    userToUpdate.Vehicles[vehicleIndex] = vehicle;
                }                
                else
                {
                    // CreationDate is always stamped on add; skipLastModifiedDateUpdate only
                    // suppresses LastModifiedDate.
                    vehicle.CreationDate = DateTime.Now;
                    if (!skipLastModifiedDateUpdate)
                    {
                        vehicle.LastModifiedDate = DateTime.Now;
                    }
                    userToUpdate.Vehicles.Add(vehicle);
                }

            }).ConfigureAwait(false);
        }

        public async Task DeleteVehicle(Vehicle vehicle, bool isSoftDelete = true)
        {
            // Reads with deleted children so that existingVehicle still carries all its records,
            // soft-deleted ones included, when it is written back through UpsertVehicle.
            var user = await this.Get(true).ConfigureAwait(false);
            var existingVehicle = user.Vehicles.SingleOrDefault(v => v.Guid == vehicle.Guid);
            var vehicleIndex = user.Vehicles.IndexOf(existingVehicle);

            if (vehicleIndex == -1)
            {
                throw new InvalidOperationException("Unable to find vehicle item to update within existing collection.");
            }

            if (isSoftDelete)
            {
                existingVehicle.DeletionDate = DateTime.Now;
                // Saves the stamped vehicle in place; passing false also refreshes its
                // LastModifiedDate.
                await this.UpsertVehicle(existingVehicle, false).ConfigureAwait(false);
            }
            else
            {
                // vehicleIndex comes from the Get(true) read, so it must match the vehicle order
                // of the user that Upsert passes in.
                await this.Upsert(userToUpdate => userToUpdate.Vehicles.RemoveAt(vehicleIndex));
            }

            // This counts vehicles in a fresh read after the delete.
            var vehicles = (await this.Get(true).ConfigureAwait(false)).Vehicles;
            // For example, with two vehicles of which one is already soft-deleted, deleting the
            // other leaves zero active vehicles, so the selection is cleared. If one active
            // vehicle remains, the configuration is left alone.
            var vehicleItems = new ObservableCollection<Vehicle>(vehicles.Where(v => !v.IsSoftDeleted));
            if (vehicleItems.Count <= 0)
            {
                await this.configurationRepository.Upsert(configToUpdate => { configToUpdate.SelectedVehicleGuid = null; });
            }
        }

        public async Task UpsertMaintenanceRecord(Vehicle vehicle, MaintenanceRecord record, bool skipLastModifiedDateUpdate = false)
        {
            var user = await this.Get(true).ConfigureAwait(false);
            var existingVehicle = user.Vehicles.SingleOrDefault(v => v.Guid == vehicle.Guid);
            var vehicleIndex = user.Vehicles.IndexOf(existingVehicle);

            if (vehicleIndex == -1)
            {
                throw new InvalidOperationException("Unable to find vehicle item to update within existing collection.");
            }

            // Only fills an unset VehicleId; a record that already has one keeps it, even if it
            // names another vehicle.
            if (!record.VehicleId.HasValue)
            {
                record.VehicleId = existingVehicle.Guid;
            }

            // Searched in the unfiltered list, so a soft-deleted record is found and updated
            // rather than added again.
            var existingRecord = user.Vehicles[vehicleIndex].MaintenanceRecords.SingleOrDefault(r => r.Guid == record.Guid);
            var recordIndex = user.Vehicles[vehicleIndex].MaintenanceRecords.IndexOf(existingRecord);

            if (recordIndex == -1)
            {
                // add operation
                await this.Upsert(userToUpdate =>
                {
                    record.CreationDate = DateTime.Now;
                    // The vehicle's LastModifiedDate below is set whatever
                    // skipLastModifiedDateUpdate says.
                    if (!skipLastModifiedDateUpdate)
                    {
                        record.LastModifiedDate = DateTime.Now;
                    }

                    // add the record to the vehicle's record collection
                    userToUpdate.Vehicles[vehicleIndex].MaintenanceRecords.Add(record);
                    userToUpdate.Vehicles[vehicleIndex].LastModifiedDate = DateTime.Now; // update the vehicle when new records are added
                }).ConfigureAwait(false);
            }
            else
            {
                // update operation
                await this.Upsert(userToUpdate =>
                {
                    if (!skipLastModifiedDateUpdate)
                    {
                        record.LastModifiedDate = DateTime.Now;
                    }

                    // replace the record in the vehicle's record collection
                    userToUpdate.Vehicles[vehicleIndex].MaintenanceRecords[recordIndex] = record;
                    userToUpdate.Vehicles[vehicleIndex].LastModifiedDate = DateTime.Now; // update the vehicle when records are changed
                }).ConfigureAwait(false);
            }
        }

        public async Task DeleteMaintenanceRecord(Vehicle vehicle, MaintenanceRecord record, bool isSoftDeleted = true)
        {
            if (isSoftDeleted)
            {
                // No lookup happens here. UpsertMaintenanceRecord finds the vehicle and record and
                // throws if the vehicle is missing, and passing false refreshes the record's
                // LastModifiedDate.
                record.DeletionDate = DateTime.Now;
                await this.UpsertMaintenanceRecord(vehicle, record, false).ConfigureAwait(false);
            }
            else
            {
                var user = await this.Get(true).ConfigureAwait(false);
                var existingVehicle = user.Vehicles.SingleOrDefault(v => v.Guid == vehicle.Guid);
                var vehicleIndex = user.Vehicles.IndexOf(existingVehicle);

                if (vehicleIndex == -1)
                {
                    throw new InvalidOperationException("Unable to find vehicle for maintenance record within existing collection.");
                }

                var existingRecord = user.Vehicles[vehicleIndex].MaintenanceRecords.SingleOrDefault(r => r.Guid == record.Guid);
                var recordIndex = user.Vehicles[vehicleIndex].MaintenanceRecords.IndexOf(existingRecord);

                if (recordIndex == -1)
                {
                    throw new InvalidOperationException("Unable to find record item to update within existing collection.");
                }

                // Removes the record from the list entirely. Like the vehicle removal, this relies
                // on vehicleIndex and recordIndex matching the user that Upsert passes in.
                await this.Upsert(userToUpdate => userToUpdate.Vehicles[vehicleIndex].MaintenanceRecords.RemoveAt(recordIndex));
            }
        }
    }
}
