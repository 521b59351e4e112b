/*
 * List page for waypoints; all of its behaviour comes from ItemListPageBase, which receives the
 * page model and location service.
 */
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.Pages
{
    public class WaypointsListPage : ItemListPageBase<Waypoint>
    {
        public WaypointsListPage(WaypointsListPageModel pageModel, ILocationService locationService) : base(pageModel, locationService)
        {
        }
    }
}
