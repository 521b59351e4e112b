/*
 * Shows the feedback popup. Unless forced, the prompt is throttled by settings stored in
 * configuration. It is skipped if the user opted out or if less than the configured usage period
 * of foreground time has passed since the last prompt. When an unforced prompt does go ahead, the
 * prompt count, date and foreground-time baseline are saved before the popup is pushed.
 */
namespace DalleVik.Portable.Services
{
    using System.Threading.Tasks;
    using Rg.Plugins.Popup.Contracts;
    using DalleVik.Portable.Models;
    using DalleVik.Portable.Pages;
    using DalleVik.Portable.PageModels;

    public class FeedbackService : IFeedbackService
    {
        private readonly IPopupNavigation popupNavigation;
        private readonly IPageResolver pageResolver;
        private readonly IConfigurationService configService;

        public FeedbackService(IPopupNavigation popupNavigation,
                              IPageResolver pageResolver,
                              IConfigurationService configService)
        {
            this.popupNavigation = popupNavigation;
            this.pageResolver = pageResolver;
            this.configService = configService;
        }

        public async Task TriggerPopup(bool force = false)
        {
            if (!force)
            {
                var config = this.configService.CurrentConfiguration;
                // A missing section is treated as a fresh FeedbackPromptConfiguration, so its
                // default values decide the throttle.
                var feedbackConfig = config.FeedbackPromptConfiguration ?? new FeedbackPromptConfiguration();
                if (feedbackConfig.DoNotAskAgain)
                {
                    return;
                }

                // Example: with a 30-minute period (1800 s), 5000 s of total foreground time and
                // the last prompt at 4000 s, 1000 < 1800, so no prompt is shown.
                if (config.AppForegroundTimeSeconds - feedbackConfig.LastPromptForegroundTimeSeconds < feedbackConfig.FeedbackUsagePeriodMinutes * 60)
                {
                    return;
                }

                // A forced prompt skips this bookkeeping, so it neither counts as a prompt nor
                // resets the throttle baseline.
                this.configService.ApplyChanges(c =>
                {
                    if (c.FeedbackPromptConfiguration == null)
                    {
                        c.FeedbackPromptConfiguration = new FeedbackPromptConfiguration();
                    }

                    c.FeedbackPromptConfiguration.PromptCount++;
                    c.FeedbackPromptConfiguration.LastPromptDate = SyncTime.UtcNow;
                    // The current foreground total becomes the baseline that the next unforced
                    // call measures against.
                    c.FeedbackPromptConfiguration.LastPromptForegroundTimeSeconds = c.AppForegroundTimeSeconds;
                });
            }

            var page = (FeedbackPopupPage)this.pageResolver.ResolveToPage<FeedbackPopupPageModel>();
            await this.popupNavigation.PushAsync(page);
        }
    }
}
