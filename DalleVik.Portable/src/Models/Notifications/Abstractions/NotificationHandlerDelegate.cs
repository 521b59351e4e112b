/*
 * Parameterless async callback, so any notification data it uses must be captured when the
 * delegate is created.
 */
using System.Threading.Tasks;

namespace DalleVik.Portable.Models.Notifications.Abstractions
{
    public delegate Task NotificationHandlerDelegate();
}
