/*
 * Adds More-menu analytics to the Finance external link. A tap first records a "TapItem" event
 * with the Finance list label. It then runs the inherited tap handling from
 * FinanceExternalLinkViewModel.
 */
using LocalyticsXamarin.Forms;
using DalleVik.Portable.PageModels.ExternalLinks;
using DalleVik.Portable.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DalleVik.Portable.PageModels.MoreTab
{
    public class MoreTabFinanceExternalLinkViewModel : FinanceExternalLinkViewModel, IMoreTabExternalLinkViewModel
    {
        private readonly ILocalyticsXamarinForms localytics;

        /// <summary>
        /// The base constructor runs before the null check, so the navigation service is handed to
        /// the base even when the constructor then throws for a missing analytics client.
        /// </summary>
        public MoreTabFinanceExternalLinkViewModel(ILocalyticsXamarinForms localytics, INavigationService navigationService) : base(navigationService)
        {
            if (localytics is null)
            {
                throw new ArgumentNullException(nameof(localytics));
            }

            this.localytics = localytics;
        }

        protected override Task OnTappedAsync(object arg)
        {
            // The event is tagged synchronously, before the base tap logic starts, so it is
            // recorded even if the base navigation later fails.
            localytics.TagEvent(AnalyticsEventTags.MoreMenu.TapItem, new Dictionary<string, string>()
            {
                { "Item", StringResources.SideDrawerPageListItemFinance }
            });

            return base.OnTappedAsync(arg);
        }
    }
}
