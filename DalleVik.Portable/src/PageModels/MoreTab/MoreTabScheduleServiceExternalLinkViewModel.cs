/*
 * Wraps the schedule-service external link for the More tab so each tap is first recorded as a
 * Localytics MoreMenu TapItem event naming the schedule service item. The tap is then handled by
 * the base link view model. The constructor rejects a null Localytics instance with
 * ArgumentNullException.
 */
using System;
using System.Reactive;
using System.Threading.Tasks;
using LocalyticsXamarin.Forms;
using DalleVik.Portable.PageModels.ExternalLinks;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.PageModels.MoreTab
{
    public class MoreTabScheduleServiceExternalLinkViewModel : ScheduleServiceExternalLinkViewModel, IMoreTabExternalLinkViewModel
    {
        private readonly ILocalyticsXamarinForms localytics;

        public MoreTabScheduleServiceExternalLinkViewModel(
            ILocalyticsXamarinForms localytics,
            IGarageService garageService,
            IAuthenticationService authenticationService,
            INavigationService navigationService) : base(garageService, authenticationService, navigationService)
        {
            this.localytics = localytics ?? throw new ArgumentNullException(nameof(localytics));
        }

        protected override Task OnTappedAsync(object arg)
        {
            // Tagging runs before the base handler, so the tap is recorded even if the base
            // handling then fails.
            localytics.TagEvent(AnalyticsEventTags.MoreMenu.TapItem, new System.Collections.Generic.Dictionary<string, string> { { "Item" , StringResources.SideDrawerPageListItemScheduleService } });

            return base.OnTappedAsync(arg);
        }
    }
}
