/*
 * Backs a feedback menu page whose commands each close this page through the navigation service
 * and then carry out one choice. Rating the app asks the rating service first and closes the page
 * afterwards. Reporting an issue and giving feedback close the page first, then open the report
 * modal or show the survey form. Arriving at the page tags the screen for analytics.
 */
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.Medallia;
using System.Threading.Tasks;
using System.Windows.Input;

namespace DalleVik.Portable.PageModels
{
    public class FeedbackListPageModel : PageModelBase
    {
        private readonly INavigationService navigationService;
        private readonly IAppRatingService appRatingService;
        private readonly IMedalliaService medalliaService;

        public FeedbackListPageModel(
            IAppRatingService appRatingService,
            INavigationService navigationService,
            IMedalliaService medalliaService)
        {
            this.navigationService = navigationService;
            this.appRatingService = appRatingService;
            this.medalliaService = medalliaService;
        }

        /// <summary>
        /// Expression-bodied, so every read of the property builds a new CommandEx instance.
        /// </summary>
        public CommandEx DoneCommand => new CommandEx(
            async () => await navigationService.GoBack(), "Feedback Done");

        public ICommand RateAppCommand => new CommandEx(
            async () =>
            {
                this.appRatingService.RateApp();
                await navigationService.GoBack();
            });

        public ICommand ReportIssueCommand => new CommandEx(
            async () =>
            {
                // The page is popped before the modal is pushed, so the report page opens over the
                // previous page instead of stacking on this one.
                await navigationService.GoBack();
                await navigationService.NavigateToModal<ReportIssuePageModel>();
            });

        public ICommand GiveFeedbackCommand => new CommandEx(
            async () =>
            {
                await navigationService.GoBack();
                medalliaService.ShowForm(AppConfig.MedalliaGenericFormId);
            });

        public override Task OnNavigatingTo(object parameter)
        {
            App.Localytics.TagScreen("Feedback");
            return Task.CompletedTask;
        }
    }
}
