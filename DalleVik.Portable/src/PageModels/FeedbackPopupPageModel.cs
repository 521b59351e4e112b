/*
 * Backs the feedback prompt popup. It logs a display event when constructed. Its close, rate,
 * report-issue and give-feedback commands each log a tap event tagged with a type and dismiss the
 * popup first. Rate then calls the rating service, report-issue opens a modal page, and
 * give-feedback shows the Medallia form and then a thank-you modal. The "do not ask again" toggle
 * flips a bool, raises change notifications and writes the preference to a persisted configuration
 * on a background thread, loading that persisted property on the first write and reusing it
 * afterwards.
 */
using System.Windows;
using System.Windows.Input;
using System.Collections.Generic;
using Rg.Plugins.Popup.Contracts;
using DalleVik.Portable.Exceptions;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.Medallia;
using Splat;
using Xamarin.Essentials;
using System;

namespace DalleVik.Portable.PageModels
{
    public class FeedbackPopupPageModel : PageModelBase
    {
        private readonly IPopupNavigation popupNavigation;
        private readonly IAppRatingService appRatingService;
        private readonly INavigationService navigationService;
        private readonly IMedalliaService medalliaService;
        private readonly IConfigurationService configurationService;
        private readonly IThreadInvocationHelper threadHelper;

        public FeedbackPopupPageModel(
            IPopupNavigation popupNavigation,
            IAppRatingService appRatingService,
            INavigationService navigationService,
            IMedalliaService medalliaService,
            IConfigurationService configurationService,
            IThreadInvocationHelper threadHelper)
        {
            this.popupNavigation = popupNavigation;
            this.appRatingService = appRatingService;
            this.navigationService = navigationService;
            this.medalliaService = medalliaService;
            this.configurationService = configurationService;
            this.threadHelper = threadHelper;

            // The display event is tagged once per constructed instance, so it counts
            // constructions of this page model rather than appearances of the popup.
            App.Localytics.TagEvent("Feedback Prompt - Displayed");
        }

        /// <summary>
        /// Each read of this property builds a new command instance, unlike
        /// DoNotAskAgainTappedCommand, which is created once and cached in its backing field.
        /// </summary>
        public ICommand CloseCommand
            => new CommandEx(
                async () =>
                {
                    App.Localytics.TagEvent("Feedback Prompt - Button Tapped",
                        new Dictionary<string, string>
                        {
                            ["type"] = "Close"
                        });
                    // The popup is popped after the event is tagged, so the tap is logged even if
                    // the pop fails.
                    await popupNavigation.PopAsync();
                });

        private ICommand doNotAskAgainTappedCommand;
        public ICommand DoNotAskAgainTappedCommand
            => this.doNotAskAgainTappedCommand
            ?? (this.doNotAskAgainTappedCommand = new CommandEx(() =>
            {
                // Only flips the flag; the setter does the notification and persistence.
                DontAskAgain = !DontAskAgain;
            }));

        /// <summary>
        /// Null until PersistDoNotAskAgain first runs; after that the loaded handle is reused for
        /// every later write.
        /// </summary>
        private IPersisted<FeedbackPromptConfiguration> feedbackPromptConfig;
        private bool doNotAskAgain;
        public bool DontAskAgain
        {
            get
            {
                return doNotAskAgain;
            }
            set
            {
                // Setting the same value returns early, so it raises no notification and does no
                // persistence write.
                if (doNotAskAgain == value)
                {
                    return;
                }

                doNotAskAgain = value;
                // Also notifies the command property, so bindings that depend on the command
                // re-read it along with the flag.
                RaisePropertyChanged(() => DoNotAskAgainTappedCommand);
                RaisePropertyChanged(() => DontAskAgain);
                PersistDoNotAskAgain();
            }
        }

        /// <summary>
        /// iOS gets the App Store wording; every other platform, Android or not, gets the Play
        /// Store wording.
        /// </summary>
        public string RateText
            => DeviceInfo.Platform == DevicePlatform.iOS ?
                StringResources.FeedbackPopupRateInAppStore :
                StringResources.FeedbackPopupRateInPlayStore;

        public ICommand RateAppCommand
            => new CommandEx(
                async () =>
                {
                    App.Localytics.TagEvent("Feedback Prompt - Button Tapped",
                        new Dictionary<string, string>
                        {
                            ["type"] = "Rate"
                        });
                    // The popup is closed before the rating flow starts, so the store or rating UI
                    // does not open underneath it.
                    await popupNavigation.PopAsync();
                    appRatingService.RateApp();
                });

        public ICommand ReportIssueCommand
            => new CommandEx(
                async () =>
                {
                    App.Localytics.TagEvent("Feedback Prompt - Button Tapped",
                        new Dictionary<string, string>
                        {
                            ["type"] = "Issue"
                        });
                    await popupNavigation.PopAsync();
                    await navigationService.NavigateToModal<ReportIssuePageModel>(true);
                });

        public ICommand GiveFeedbackCommand
            => new CommandEx(
                async () =>
                {
                    App.Localytics.TagEvent("Feedback Prompt - Button Tapped",
                        new Dictionary<string, string>
                        {
                            ["type"] = "Feedback"
                        });
                    await popupNavigation.PopAsync();
                    // The Medallia form is requested before the thank-you modal is pushed, so both
                    // open from the same tap.
                    medalliaService.ShowForm(AppConfig.MedalliaGenericFormId);
                    await navigationService.NavigateToModal<ReportIssueThankYouPageModel>(true, true);
                });

        private void PersistDoNotAskAgain()
        {
            // Runs off the UI thread and the returned task is discarded with Forget, so the caller
            // never waits and errors surface only through the catch below.
            threadHelper.InvokeOnBackgroundThread(async () =>
            {
                try
                {
                    if (feedbackPromptConfig == null)
                    {
                        feedbackPromptConfig = await configurationService.GetPersistedProperty<FeedbackPromptConfiguration>("FeedbackPromptConfiguration");
                    }

                    // Read-modify-write: the current config is fetched, its flag set, and the
                    // whole value assigned back through Value so the persisted wrapper receives
                    // the change. DontAskAgain is read when this runs, so if the user toggles
                    // again before then, the latest value is written.
                    FeedbackPromptConfiguration config = feedbackPromptConfig.Value;
                    config.DoNotAskAgain = DontAskAgain;
                    feedbackPromptConfig.Value = config;
                }
                catch (Exception e)
                {
                    // Failures are logged as warnings and not rethrown; the in-memory flag keeps
                    // its new value even if the write failed.
                    this.Log().Warn(e, "Error persisting app feedback 'do not ask again' preference.");
                }
            }).Forget();
        }
    }
}
