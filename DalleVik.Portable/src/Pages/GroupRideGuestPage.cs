/*
 * Builds a guest page on the shared GuestPage base and adds one back-or-done toolbar item that
 * runs the model's BackOrDoneCommand and is visible only while IsPagePresentedModally is true.
 */
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    public class GroupRideGuestPage : Portable.GuestPage
    {
        readonly PageModels.GroupRideGuestPageModel pageModel;

        public GroupRideGuestPage(
            Services.DeviceInformationServiceBase display,
            IFeatureService featureService,
            PageModels.GroupRideGuestPageModel pageModel
        ) : base(display, featureService, pageModel)
        {
            // The field must be set before UpdateToolbar runs, because UpdateToolbar reads its
            // command from it.
            BindingContext = this.pageModel = pageModel;
            AutomationId = "GroupRideGuestPage";
            Title = StringResources.TrackerStatusPageTitle.SkuCasing();
            UpdateToolbar();
        }

        void UpdateToolbar()
        {
            var backOrDone = new Controls.BackToolbarItem {
                Command = pageModel.BackOrDoneCommand,
            };
            backOrDone.SetBinding(
                Controls.ToolbarItemWithVisibility.IsVisibleProperty,
                nameof(PageModels.GroupRideGuestPageModel.IsPagePresentedModally));
            ToolbarItems.Add(backOrDone);
        }
    }
}
