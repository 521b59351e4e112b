using DalleVik.Portable.Models.Notifications;
using DalleVik.Portable.Models.Notifications.Abstractions;

namespace DalleVik.Portable.Services
{
    public interface IDiagnosticTroublePushNotificationHandler : IPushNotificationHandler<DiagnosticTroubleNotification> { }

    public interface ILowBatteryPushNotificationHandler : IPushNotificationHandler<LowBatteryNotification> { }

    public interface IMileageBasedMaintenanceNotificationHandler : IPushNotificationHandler<MileageBasedMaintenanceNotification> { }

    public interface IPreHibernationAlertNotificationHandler : IPushNotificationHandler<PreHibernationAlertNotification> { }

    public interface IStopMessagePushNotificationHandler : IPushNotificationHandler<StopMessageNotification> { }

    public interface ITalvitraDeviceInstalledNotificationHandler : IPushNotificationHandler<TalvitraDeviceInstalledNotification> { }

    public interface ITalvitraDeviceRemovedNotificationHandler : IPushNotificationHandler<TalvitraDeviceRemovedNotification> { }

    public interface ITalvitraDeviceUpdatePushNotificationHandler : IPushNotificationHandler<TalvitraDeviceUpdatedNotification> { }
}
