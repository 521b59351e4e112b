/*
 * Handles generic push notifications; the typed overload forwards to the NotificationBase
 * overload, which returns a completed task.
 */
using System.Threading.Tasks;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Models.Notifications.Abstractions;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.Models.Notifications.PushNotificationHandlers
{
    public class GenericPushNotificationHandler : IGenericPushNotificationHandler
    {
        private readonly IEventHub eventHub;
        private readonly INavigationService navigationService;
        
        public GenericPushNotificationHandler(IEventHub eventHub, INavigationService navigationService)
        {
            this.eventHub = eventHub;
            this.navigationService = navigationService;
        }

        public Task HandleAsync(GenericNotification notification)
        {
            // The cast selects the NotificationBase overload; without it, overload resolution
            // would pick this method again and recurse.
            return HandleAsync((Abstractions.NotificationBase) notification);
        }
        
        public Task HandleAsync(Abstractions.NotificationBase notification)
        {
            // Completes synchronously, so awaiting it returns at once.
            return Task.CompletedTask;
        }
    }
}
