/*
 * Joins storage, wipe and sync-source roles for PlannedRide, and adds a lookup of a ride's feature
 * collection.
 */
using System.Threading.Tasks;
using DalleVik.Portable.Models.V2;
using DalleVik.Portable.Synchronizer2;

namespace DalleVik.Portable.Storage.V2
{
  public interface IPlannedRideRepository : IRepository<PlannedRide>, IWipeable, ISynchronizableSource<PlannedRide>
  {
    Task<PlannedRideFeatureCollection> GetPlannedRideFeatures(PlannedRide plannedRide);
  }
}
