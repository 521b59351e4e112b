/*
 * Extends the synchronizable source contract for NotificationBase with a lookup of one
 * notification by its Guid id.
 */
using System;
using System.Threading.Tasks;
using DalleVik.Portable.Models.Notifications.Abstractions;
using DalleVik.Portable.Synchronizer2;

namespace DalleVik.Portable.Services
{
    public interface INotificationServiceClient : ISynchronizableSource<NotificationBase>
    {
        Task<NotificationBase> GetModelByNotificationId(Guid id);
    }
}
