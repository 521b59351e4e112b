/*
 * Contract for showing a local notification by title, message and channel, optionally with a
 * string dictionary of data.
 */
namespace DalleVik.Portable.Services
{
    using System.Collections.Generic;

    public interface ILocalNotificationService
    {
        void Show(string title, string message, string channel);

        void Show(string title, string message, string channel, IDictionary<string, string> notificationData);
    }
}
