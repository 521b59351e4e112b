/*
 * Kinds of alert notification and their created or deleted status; both enums map zero to
 * Undefined, so an unset value reads as Undefined.
 */
namespace DalleVik.RemoteOperations.Models.TcuPlatform
{
    public enum AlertNotificationTypes
    {
        Undefined = 0,
        EvLowBattery = 1,
        EvVeryLowBattery = 2,
        EvCriticalLowBattery = 3,
        MILStatusRed = 4,
        MILStatusYellow = 5,
        MILStatusYellowFlashing = 6,
        Valet = 7,
        FriendlyDrive = 8,
        ServiceReminder = 9,
    }

    public enum AlertNotificationStatuses
    {
        Undefined = 0,
        Created = 1,
        Deleted = 2,
    }
}
