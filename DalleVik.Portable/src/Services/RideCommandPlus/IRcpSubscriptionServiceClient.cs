/*
 * Declares a client contract that fetches a List of RcpSubscription entries for a VIN string.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DalleVik.Portable.Models.RideCommandPlus;

namespace DalleVik.Portable.Services.RideCommandPlus
{
    public interface IRcpSubscriptionServiceClient
    {
        Task<List<RcpSubscription>> Get(string vin);
    }
}
