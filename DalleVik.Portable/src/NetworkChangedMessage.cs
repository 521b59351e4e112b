/*
 * Reports an internet-access transition as a before-and-after pair of InternetAccess values, both
 * fixed at construction.
 */
using DalleVik.Portable.Services;

namespace DalleVik.Portable
{
    public class NetworkChangedMessage
    {
        public NetworkChangedMessage(InternetAccess oldAccess, InternetAccess newAccess)
        {
            OldAccess = oldAccess;
            NewAccess = newAccess;
        }

        public InternetAccess OldAccess { get; private set; }
        public InternetAccess NewAccess { get; private set; }
    }
}
