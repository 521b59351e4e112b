/*
 * Declares a single asynchronous lookup that takes a Vehicle and yields its RcpSubscription
 * entries.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.RideCommandPlus;

namespace DalleVik.Portable.Services.RideCommandPlus
{
    public interface IRcpSubscriptionService
    {
        Task<IEnumerable<RcpSubscription>> GetAndUpdateAsync(Vehicle vehicle);
    }
}
