/*
 * Handles taps on diagnostic trouble notifications: the shared base tap behaviour runs first, then
 * the view model goes back one navigation step and passes the notification to its diagnostic
 * trouble push-notification handler.
 */
using System;
using System.Threading.Tasks;

using LocalyticsXamarin.Forms;

using DalleVik.Portable.Models.Notifications;
using DalleVik.Portable.Models.Notifications.Abstractions;
using DalleVik.Portable.PageModels.Notifications.Abstractions;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.PageModels.Notifications
{
    public class DiagnosticTroubleNotificationViewModel
        : NotificationViewModelBase<DiagnosticTroubleNotification>
    {
        private readonly IDiagnosticTroublePushNotificationHandler actionHandler;
        private readonly NavigationService navigationService;

        public DiagnosticTroubleNotificationViewModel(IDiagnosticTroublePushNotificationHandler diagnosticTroublePushNotificationHandler,
                                                      NavigationService navigationService,
                                                      ILocalyticsXamarinForms localyticsXamarinForms,
                                                      INotificationService notificationService,
                                                      DiagnosticTroubleNotification entity)
            : base(localyticsXamarinForms, notificationService, entity)
        {
            this.actionHandler = diagnosticTroublePushNotificationHandler;
            this.navigationService = navigationService;
        }

        protected override async Task OnTappedAsync()
        {
            // Read into a local before the base call, so the handler receives the entity that was
            // tapped even if the base step reassigns Entity.
            var entity = this.Entity;

            await base.OnTappedAsync();
            await this.OnHandleActionAsync(entity);
        }

        /// <summary>
        /// Virtual, so subclasses can replace the back-then-handle sequence; the base tap step has
        /// already completed when this runs.
        /// </summary>
        protected virtual async Task OnHandleActionAsync(DiagnosticTroubleNotification notification)
        {
            // The back navigation is awaited first, so the handler acts only after it completes.
            await this.navigationService.GoBack(null, false);
            await this.actionHandler.HandleAsync(notification);
        }
    }
}
