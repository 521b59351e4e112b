/*
 * Planned ride entity contract: list all rides, fetch one by guid string, create, upsert and
 * delete. When Upsert is called through this interface and setLastModifiedDate is omitted, it is
 * true.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Services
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
