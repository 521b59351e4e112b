/*
 * Stores planned rides through the shared Repository base and keeps each ride's positions in a
 * separate file, handled by the log repository taken from the position parser. Create, Get and
 * StoreModel run under safeMutex, with Get and StoreModel locking per ride key. StoreModel
 * replaces a ride by deleting the old record, plus its file when new positions arrive, before
 * CreateHelper recreates both. The polyline method parses that file, resamples it and saves a
 * changed distance back.
 */
using DalleVik.Portable.Common.Events;
using Akavache;
using DalleVik.Portable.Models;
using Splat;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.Synchronizer2;

namespace DalleVik.Portable.Storage
{
	public class PlannedRideRepository : Repository<PlannedRide>, IPlannedRideRepository, ISynchronizableSource<PlannedRide>
	{
		public SyncType SyncType => SyncType.Local;
		PositionDetailsParser parser;
		FlatFileLogRepository logRepository;
		//this is the absolute number of points we want from between start to end
		const int MaxPointsInPolyline = 2000;

		public PlannedRideRepository(IBlobCache blobCache, PositionDetailsParser parser, IEventHub eventHub, IInMemoryDataCache<PlannedRide> inMemoryDataCache)
			: base(blobCache, eventHub, inMemoryDataCache)
		{
			this.parser = parser;
			// Taken from the parser instead of being injected, so file writes and deletes go
			// through the repository the parser holds.
			this.logRepository = parser.LogRepository;
		}

		public async Task Create(PlannedRide plannedRide)
		{
			bool isLocked = false;
			try
            {
				isLocked = await safeMutex.WaitAsync();
				await CreateHelper(plannedRide).ConfigureAwait(false);
			}
            catch (Exception ex)
            {
				// Errors are logged and not rethrown, so Create returns normally even when nothing
				// was stored.
				this.Log().Debug($"Unable to update planned ride.");
			}
            finally
            {
				if (isLocked)
				{
					safeMutex.Release();
				}
			}
        }

		public async Task<List<PositionDetail>> GetPlannedRidePositionLogs(PlannedRide plannedRide)
		{
			List<PositionDetail> positionLogs = new List<PositionDetail>();
			if (plannedRide != null)
				positionLogs = (await parser.ParseFile(plannedRide.PositionsFile))?.ToList();
			return positionLogs;
		}

		public async Task<PolyLineWithDistance> GetRidePolylineFromLogRecalculateDistance(Guid guid)
        {
			var ride = await Get(guid.ToString());
			if (ride == null)
            {
				return null;
            }

			var rows = await ParseLogRowsForPlannedRide(ride);

			var polyWithDistance = CreatePolyLineFromLogRowsCalculateDistance(rows);
			// Compares whole meters only. Stored 1234.9 and computed 1234.2 both become 1234, so
			// nothing is saved, while 1234.9 against 1235.1 updates the ride.
			if ((int)ride.TotalDistanceInMeters != (int)polyWithDistance.DistanceMeters)
            {
				ride.TotalDistanceInMeters = polyWithDistance.DistanceMeters;
				try
				{
					await Update(ride, true, false).ConfigureAwait(false);
				}
				catch (InvalidOperationException)
				{
					//service is throwing this intermittently.  Our implementation may be to
					//blame, so leaving this here so we know we are tripping it. 
				}
			}

			return polyWithDistance;
		}

		public async Task DeleteRideAndFiles(PlannedRide ride, bool softDelete = true)
		{
			await DeletePositionFile(ride);
			// Uses base.Get rather than the locking override. Its default excludes soft-deleted
			// rides, so an already soft-deleted ride is not deleted again, though its file is
			// still removed.
			if (await base.Get(ride.GuidKey) != null)
				await Delete(ride.GuidKey, softDelete, true);
		}

		public override async Task<PlannedRide> Get(string key, bool includeSoftDeleted = false)
		{
			PlannedRide plannedRide = null;
			bool isLocked = false;
			try
			{
				// Locks on this key only; any failure is logged and the method returns null.
				isLocked = await safeMutex.WaitAsync(itemKey: key);
				plannedRide = await base.Get(key, includeSoftDeleted).ConfigureAwait(false);
			}
			catch (Exception ex)
			{
				this.Log().Debug($"Unable to get planned ride.");
			}
			finally
			{
				if (isLocked)
				{
					safeMutex.Release(itemKey: key);
				}
			}
			return plannedRide;
		}

		public async Task<PlannedRide> GetModel(Guid id, bool summaryDataOnly = false)
		{
			return await Get(id.ToString(), true);
		}

		public async Task<IEnumerable<PlannedRide>> GetModels(bool summaryDataOnly = false, DateTime? receivedAfter = null)
		{
			var plannedRides = await GetAll(true);
			if (receivedAfter.HasValue)
				plannedRides = plannedRides.Where(r => r.LastModifiedDate > receivedAfter || r.Snapshots == null);
			return plannedRides;
		}

		public Task DeleteModel(PlannedRide model)
		{
			return DeleteRideAndFiles(model);
		}

		public async Task StoreModel(PlannedRide model)
		{
			bool isLocked = false;
			// A ride carrying positions is fully replaced, file included, before the lock is
			// taken. Without positions, only the stored record is removed inside the lock, and any
			// existing file stays.
			var hasPositionFile = model.Positions != null && model.Positions.Any();
			if (hasPositionFile)
			{
				await DeleteRideAndFiles(model, false).ConfigureAwait(false);
			}
			try
			{
				// If the wait returns false, the body still runs and only the Release is skipped.
				isLocked = await safeMutex.WaitAsync(60000, itemKey: model.GuidKey);
				if (!hasPositionFile)
				{
					if (await base.Get(model.GuidKey).ConfigureAwait(false) != null)
					{
						await base.Delete(model.GuidKey, false, true).ConfigureAwait(false);
					}
				}
				await CreateHelper(model).ConfigureAwait(false);
			}
			catch (Exception ex)
			{
				this.Log().Debug($"Unable to update planned ride.");
				throw;
			}
			finally
			{
				if (isLocked)
				{
					safeMutex.Release(itemKey: model.GuidKey);
				}
			}
		}

		public override async Task DeleteAll(bool softDelete = true, bool includeSoftDeleted = false)
		{
			// Each listed ride's position file is deleted before the base removes the records.
			var rides = (await GetAll(includeSoftDeleted)).ToList();
			foreach (var ride in rides)
			{
				await DeletePositionFile(ride);
			}
			await base.DeleteAll(softDelete, includeSoftDeleted);
		}

		private async Task CreateHelper(PlannedRide plannedRide)
		{
			if (plannedRide != null)
			{
				// PositionsFile is always reset to the default name before the record is created,
				// so the stored record and the file written next share that name.
				plannedRide.PositionsFile = plannedRide.GetDefaultPositionsFilename();
				await base.Create(plannedRide).ConfigureAwait(false);
				if (plannedRide.PositionsFile != null && plannedRide.Positions != null)
					await logRepository.WriteFile(plannedRide.PositionsFile, plannedRide.Positions).ConfigureAwait(false);
			}
		}

		private async Task DeletePositionFile(PlannedRide ride)
		{
			if (ride.PositionsFile != null)
				await logRepository.DeleteFile(ride.PositionsFile);
		}

		private async Task<List<PositionDetail>> ParseLogRowsForPlannedRide(PlannedRide ride)
		{
			List<PositionDetail> logRows = new List<PositionDetail>();
			// A numRetries of 1 gives two attempts: a missing file waits 500 ms and tries once
			// more, and if that also fails the empty list is returned.
			int numRetries = 1;
			for (int i = 0; i <= numRetries; i++)
            {
				try
				{
					var rows = await parser.ParseFile(ride.PositionsFile);
					logRows = rows?.ToList() ?? new List<PositionDetail>();
				}
				catch (System.IO.FileNotFoundException ex)
				{
					if (i < numRetries) await Task.Delay(500); //this is an off chance that it needs a few milliseconds for the file to start in an app fresh start
					continue;
				}
				break;
			}
								
			return logRows;
		}

		private PolyLineWithDistance CreatePolyLineFromLogRowsCalculateDistance(List<PositionDetail> logRows)
		{
			PolyLineWithDistance polylineinfo = new PolyLineWithDistance();
								
			//resample inline
			//we want a fixed number of points in our polyline, and we want the points to span from start to finish
			//there may be any number of positions, but we want the polyline to span from
			//  start to finish with ~N points					                    

			double exactElementStep = logRows.Count / (double)MaxPointsInPolyline;
			// For example, 5000 rows give a step of 2.5, which keeps rows 0, 2, 5, 7, 10 and so
			// on, 2000 points in all. 1000 rows give 0.5, raised to 1, which keeps every row.
			if (exactElementStep < 1) exactElementStep = 1;
			
			double nextAddedPointIndex = 0;

			double distanceInMeters = 0;
			if (logRows.Count > 0)
            {
				// The point type comes from the first row alone: timed positions when it has a
				// DateTime, plain positions otherwise.
				bool hasValidTime = logRows[0].DateTime.HasValue;
				
				ILatLon previous = new Position(logRows[0].Latitude, logRows[0].Longitude);
				for (int i = 0; i < logRows.Count; i++)
				{
					var newest = logRows[i];
					var current = !hasValidTime ? (ILatLon)new Position(newest.Latitude, newest.Longitude) : (ILatLon)new TimedPosition(newest.Latitude, newest.Longitude, newest.DateTime.Value);
					// Only rows that reach the running index join the polyline, but distance is
					// summed over every row. The first pass measures row 0 against itself and adds
					// nothing.
					if (i >= (int)nextAddedPointIndex)
					{
						polylineinfo.Coordinates.Add(current);
						nextAddedPointIndex = nextAddedPointIndex + exactElementStep;
					}

					//distance calc
					distanceInMeters += current.DistanceTo(previous).Meters;
					previous = current;

				}
			}

			polylineinfo.DistanceMeters = distanceInMeters;

			return polylineinfo;
		}

	}
}
