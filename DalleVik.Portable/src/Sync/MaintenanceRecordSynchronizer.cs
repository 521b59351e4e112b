/*
 * Synchronizes maintenance records between locally stored user data and a remote service, one
 * vehicle at a time, skipping soft-deleted vehicles. Synchronize loads the user and, for each
 * vehicle, sets vehicleToSync and then runs the base synchronization. Every overridden hook below
 * reads that shared field, so it must be set before base.Synchronize runs. Local changes edit the
 * vehicle's record list and are then saved in one call; remote changes are sent as deletes, then
 * inserts, then updates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.Sync;
using DalleVik.Portable.Storage;
using Splat;
using Newtonsoft.Json;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.Sync
{
	public class MaintenanceRecordSynchronizer : SynchronizerBase <MaintenanceRecord>, IEnableLogger
	{
		private UserRepository userRepository;
		private IMaintenanceRecordServiceClient maintenanceRecordServiceClient;
		/// <summary>
		/// The vehicle currently being synchronized; it is overwritten on each pass of the loop in
		/// Synchronize.
		/// </summary>
		private Vehicle vehicleToSync;

		public MaintenanceRecordSynchronizer (
			UserRepository userRepository,
			IMaintenanceRecordServiceClient maintenanceRecordServiceClient
		)
		{
			this.userRepository = userRepository;
			this.maintenanceRecordServiceClient = maintenanceRecordServiceClient;
		}

		public override async Task Synchronize()
		{
			var user = await this.userRepository.Get(true);

			foreach (var vehicle in user.Vehicles.Where(v => !v.IsSoftDeleted))
			{
				this.vehicleToSync = vehicle;
				await base.Synchronize();
			}
		}

		protected override Task<IEnumerable<MaintenanceRecord>> GetLocalModels()
		{
			// Wraps the in-memory list in an already-completed task, because no asynchronous work
			// is needed here.
			var tcs = new TaskCompletionSource<IEnumerable<MaintenanceRecord>>();

			tcs.SetResult(this.vehicleToSync.MaintenanceRecords);
			return tcs.Task;
		}

		protected override async Task<IEnumerable<MaintenanceRecord>> GetRemoteModels()
		{
			return await this.maintenanceRecordServiceClient.GetByVehicleId(this.vehicleToSync.Guid);
		} 

		protected override async Task UpdateLocalModels()
		{
			foreach (var updated in LocalsToPersist)
			{
				// Removes the record that has the same Guid and then adds the new one, which moves
				// the updated record to the end of the list.
				this.vehicleToSync.MaintenanceRecords.Remove(this.vehicleToSync.MaintenanceRecords.FirstOrDefault(m => m.Guid.Equals(updated.Guid)));
				this.vehicleToSync.MaintenanceRecords.Add(updated);
			}

			foreach (var deleted in LocalsToDelete)
			{
				this.vehicleToSync.MaintenanceRecords.Remove(this.vehicleToSync.MaintenanceRecords.FirstOrDefault(m => m.Guid.Equals(deleted.Guid)));
			}

			// Saves the vehicle once, after all local edits for it are made.
			await this.userRepository.UpsertVehicle(this.vehicleToSync, true);
		}

		protected override async Task UpdateRemoteModels()
		{
			// Delete
			foreach (var deleted in RemotesToDelete)
			{
				// ConfigureAwait(false) lets each remote call continue without returning to the
				// captured context.
				await this.maintenanceRecordServiceClient.Delete(deleted.Guid).ConfigureAwait(false);
			}

			// Insert
			foreach (var inserted in RemotesToCreate)
			{
				await this.maintenanceRecordServiceClient.Insert(inserted).ConfigureAwait(false);
			}

			// Update
			foreach (var updated in RemotesToUpdate)
			{
				await this.maintenanceRecordServiceClient.Update(updated).ConfigureAwait(false);
			}
		}
	}
}
