/*
 * Guest version of the waypoints page. It passes its services and page model to GuestPage and sets
 * a resource title.
 */
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.Pages
{
    public class WaypointsGuestPage : Portable.GuestPage
    {
        public WaypointsGuestPage(DeviceInformationServiceBase display, IFeatureService featureService, WaypointsGuestPageModel pageModel) : base(display, featureService, pageModel)
        {
            // SkuCasing is applied to the title, as on the Rides guest page.
            Title = StringResources.WaypointsListPageTitle.SkuCasing();
        }
    }
}
