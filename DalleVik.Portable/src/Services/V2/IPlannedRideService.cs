/*
 * Entity service for V2 planned rides: get all or one by string guid, create, upsert with optional
 * last-modified stamping, and delete.
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using DalleVik.Portable.Models.V2;

namespace DalleVik.Portable.Services.V2
{
    public interface IPlannedRideService : IEntityService
    {
        Task<IEnumerable<PlannedRide>> Get();
        Task<PlannedRide> Get(string guid);
        Task Create(PlannedRide plannedRide);
        Task Upsert(PlannedRide plannedRide, bool setLastModifiedDate = true);
        Task Delete(PlannedRide plannedRide);
    }
}
