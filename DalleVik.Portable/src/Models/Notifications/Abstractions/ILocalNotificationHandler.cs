/*
 * Handler for local notification payloads. CanHandle reports whether it accepts a string key-value
 * payload, and HandleAsync processes that payload.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DalleVik.Portable.Models.Notifications.Abstractions
{
    public interface ILocalNotificationHandler
    {
        bool CanHandle(IDictionary<string, string> data);

        Task HandleAsync(IDictionary<string, string> data);
    }
}
