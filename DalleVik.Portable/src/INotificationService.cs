/*
 * Declares notification handling: an observable list with a new-item count, device permission
 * checks and requests, marking read, deleting, clearing, syncing and filtering, and handling local
 * notifications from string data or push notifications by guid or object.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Notifications.Abstractions;

namespace DalleVik.Portable
{
    public interface INotificationService
    {
        ObservableCollectionEx<NotificationBase> Notifications { get; set; }
        int NewNotificationCount { get; }

        Task<bool> HasDevicePermissionAsync();
        /// <summary>
        /// overrideDenied defaults to true here but has no default in
        /// ConfirmAndRequestDevicePermissionAsync.
        /// </summary>
        Task RequestDevicePermissionAsync(bool overrideDenied = true);
        Task MarkNotificationAsRead(NotificationBase notification);
        Task DeleteNotification(NotificationBase notification, bool syncronize = true);
        Task ClearNotifications();
        Task SyncNotifications();
        Task<bool> FilterNotifications(IEnumerable<NotificationBase> notifications);
        Task HandleLocalNotification(IDictionary<string, string> notificationData);
        Task HandlePushNotification(Guid guid);
        Task HandlePushNotification<T>(T notification) where T : NotificationBase;
        Task ConfirmAndRequestDevicePermissionAsync(bool overrideDenied);
    }
}
