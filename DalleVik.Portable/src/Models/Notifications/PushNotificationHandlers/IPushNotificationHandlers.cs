/*
 * Declares one handler interface per notification kind, each a named form of
 * IPushNotificationHandler<T> for that notification class, so that a handler can be registered and
 * looked up by its own interface. ILocationBumpAlertPushNotificationHandler extends two forms, so
 * one implementation handles both bump alerts and geofence breaches.
 */
using System.Threading.Tasks;
using DalleVik.Portable.Models.Notifications.Abstractions;

namespace DalleVik.Portable.Models.Notifications
{
    /// <summary>Handles a notification that no typed handler takes.</summary>
    public interface IGenericPushNotificationHandler : IPushNotificationHandler<GenericNotification>
    {
        /// <summary>
        /// Takes the base notification type, so it accepts a notification of any class, not only
        /// GenericNotification.
        /// </summary>
        Task HandleAsync(NotificationBase notification);
    }

    public interface ILocationBumpAlertPushNotificationHandler : IPushNotificationHandler<BumpAlertNotification>, IPushNotificationHandler<GeofenceBreachNotification>
    {
    }

    public interface ISOSAlertPushNotificationHandler : IPushNotificationHandler<SOSAlertNotification>
    {
    }

    public interface IPostRideReportPushNotificationHandler : IPushNotificationHandler<PostRideReportNotification>
    {
    }

    public interface IDiagnosticTroublePushNotificationHandler : IPushNotificationHandler<DiagnosticTroubleNotification>
    {
    }

    public interface IIgnitionSecurityPushNotificationHandler : IPushNotificationHandler<IgnitionSecurityNotification>
    {
    }

    public interface ILowBatteryPushNotificationHandler : IPushNotificationHandler<LowBatteryNotification>
    {
    }

    public interface IMileageBasedMaintenanceNotificationHandler : IPushNotificationHandler<MileageBasedMaintenanceNotification>
    {
    }

    public interface IPreHibernationAlertNotificationHandler : IPushNotificationHandler<PreHibernationAlertNotification>
    {
    }

    public interface IStopMessagePushNotificationHandler : IPushNotificationHandler<StopMessageNotification>
    {
    }

    public interface ITalvitraDeviceInstalledNotificationHandler : IPushNotificationHandler<TalvitraDeviceInstalledNotification>
    {
    }

    public interface ITalvitraDeviceRemovedNotificationHandler : IPushNotificationHandler<TalvitraDeviceRemovedNotification>
    {
    }

    public interface ITalvitraDeviceUpdatePushNotificationHandler : IPushNotificationHandler<TalvitraDeviceUpdatedNotification>
    {
    }
}
