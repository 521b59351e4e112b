/*
 * Wraps the shopping external link for the More tab so each tap is first recorded as a Localytics
 * MoreMenu TapItem event naming the shopping item. The tap is then handled by the base link view
 * model. A null Localytics instance is rejected in the constructor.
 */
using System;
using System.Reactive;
using System.Threading.Tasks;
using LocalyticsXamarin.Forms;
using DalleVik.Portable.PageModels.ExternalLinks;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.PageModels.MoreTab
{
    public class MoreTabShoppingExternalLinkViewModel : ShoppingExternalLinkViewModel, IMoreTabExternalLinkViewModel
    {
        private readonly ILocalyticsXamarinForms localytics;

        public MoreTabShoppingExternalLinkViewModel(
            ILocalyticsXamarinForms localytics,
            INavigationService navigationService) : base(navigationService)
        {
            this.localytics = localytics ?? throw new ArgumentNullException(nameof(localytics));
        }

        protected override Task OnTappedAsync(object arg)
        {
            // The event is tagged before the base handler runs, so it is recorded even if that
            // handling fails.
            localytics.TagEvent(AnalyticsEventTags.MoreMenu.TapItem, new System.Collections.Generic.Dictionary<string, string> { { "Item" , StringResources.SideDrawerPageListItemShopping } });

            return base.OnTappedAsync(arg);
        }
    }
}
