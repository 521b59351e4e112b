/*
 * Carries the event visibility to pass along during navigation.
 */
namespace DalleVik.Portable.Models
{
    public class EventNavigationParameter
    {
        public EventVisibility EventVisibility { get; set; }
    }
}
