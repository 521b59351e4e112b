/*
 * Guest version of the Rides tab. It hands its services and page model to GuestPage and sets the
 * tab title from a resource.
 */
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.Pages
{
    public class RidesGuestPage : Portable.GuestPage
    {
        public RidesGuestPage(DeviceInformationServiceBase display, IFeatureService featureService, RidesGuestPageModel pageModel)
            : base(display, featureService, pageModel)
        {
            // UI automation uses this id to find the page.
            AutomationId = "RidesGuestPage";
            Title = StringResources.RidesTabTitle.SkuCasing();
        }
    }
}
