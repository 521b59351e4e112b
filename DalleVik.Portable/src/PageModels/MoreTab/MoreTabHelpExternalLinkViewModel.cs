/*
 * Adds More-menu analytics to the Help external link. A tap first records a "TapItem" event with
 * the Help list label. It then falls through to HelpExternalLinkViewModel, which also receives the
 * ride type service.
 */
using LocalyticsXamarin.Forms;
using DalleVik.Portable.PageModels.ExternalLinks;
using DalleVik.Portable.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DalleVik.Portable.PageModels.MoreTab
{
    public class MoreTabHelpExternalLinkViewModel : HelpExternalLinkViewModel, IMoreTabExternalLinkViewModel
    {
        private readonly ILocalyticsXamarinForms localytics;

        /// <summary>
        /// The ride type and navigation services go to the base before the analytics argument is
        /// checked, so a null client still throws, but only after the base is built.
        /// </summary>
        public MoreTabHelpExternalLinkViewModel(ILocalyticsXamarinForms localytics, IRideTypeService rideTypeService, INavigationService navigationService) : base(rideTypeService, navigationService)
        {
            if (localytics is null)
            {
                throw new ArgumentNullException(nameof(localytics));
            }

            this.localytics = localytics;
        }

        protected override Task OnTappedAsync(object arg)
        {
            // Tagging happens before the base handling starts, so the tap is counted whatever the
            // base does next.
            localytics.TagEvent(AnalyticsEventTags.MoreMenu.TapItem, new Dictionary<string, string>()
            {
                { "Item", StringResources.SideDrawerPageListItemHelp }
            });

            return base.OnTappedAsync(arg);
        }
    }
}
