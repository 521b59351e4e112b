/*
 * Base class for local notification handlers: a handler accepts a data dictionary only when its
 * DataIdType entry equals the id type that the subclass passes to the constructor.
 */
using DalleVik.Portable.Models.Notifications.Abstractions;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DalleVik.Portable.Models.Notifications.Local
{
    public abstract class BaseLocalNotificationHandler : ILocalNotificationHandler
    {
        private readonly string idType;

        public abstract Task HandleAsync(IDictionary<string, string> data);

        public BaseLocalNotificationHandler(string idType)
        {
            this.idType = idType;
        }

        public virtual bool CanHandle(IDictionary<string, string> data)
        {
            if (data == null)
            {
                return false;
            }

            // A null dictionary or a missing key yields false, and the comparison is an exact,
            // case-sensitive string match.
            var hasIdType = data.TryGetValue("DataIdType", out string dataIdType);
            return hasIdType && dataIdType == idType;
        }
    }
}
