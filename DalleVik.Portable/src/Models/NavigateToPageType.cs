/*
 * Target pages for navigation: group ride or trails.
 */
namespace DalleVik.Portable.Models
{
    public enum NavigateToPageType
    {
        GroupRide,
        Trails
    }
}
