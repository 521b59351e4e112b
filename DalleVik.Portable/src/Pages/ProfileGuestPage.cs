/*
 * A guest page on the shared GuestPage base that only sets its title, the account page title
 * string passed through SkuCasing.
 */
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    public class ProfileGuestPage : Portable.GuestPage
    {
        public ProfileGuestPage(
            Services.DeviceInformationServiceBase display,
            IFeatureService featureService,
            PageModels.ProfileGuestPageModel pageModel
        ) : base(display, featureService, pageModel)
        {
            Title = StringResources.AccountPageTitle.SkuCasing();
        }
    }
}
