/*
 * Drives the drawer that shows one riding condition report picked on the map. OnNavigatedTo
 * receives the report, tags an analytics event and caches the signed-in profile, while the report
 * setter re-announces the properties derived from it: reported-by visibility, abuse link
 * visibility and age text. Reporting abuse starts in ConfirmReportAbuse, which sends guests to the
 * sign-in prompt. Otherwise it confirms with an action sheet before ReportTrailConditionAbuse
 * flags and submits the report and publishes a success or error popup message on the event hub.
 * The cached profile is also refreshed on every authentication change message.
 */
using System;
using System.Collections.Generic;

using System.Globalization;
using System.Threading.Tasks;

using DalleVik.Portable.Services;
using Splat;
using Acr.UserDialogs;
using DalleVik.Portable.Services.Share;
using DalleVik.Portable.Models;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Common.Events;

namespace DalleVik.Portable.PageModels
{
    public class RidingConditionsDrawerViewModel : TopDrawerViewModel, IEnableLogger
    {
        /// <summary>
        /// Snapshot of CurrentAuthenticatedUserProfile, refreshed in OnNavigatedTo and on each
        /// AuthenticationStateChangedMessage. When it is null, the abuse link shows for any report
        /// and submitting abuse throws.
        /// </summary>
        protected UserProfileDetail profile;

        private readonly IRidingConditionsService conditionsService;
        /// <summary>
        /// Map page that hosts this drawer; used only to run its LoginCommand when a guest agrees
        /// to sign in.
        /// </summary>
        private readonly MapPageModel pageModel;
        private readonly TimeSpanConverter timeSpanConverter;

        public RidingConditionsDrawerViewModel(MapPageModel pageModel,
                                            IRidingConditionsService conditionsService,
                                            IConfigurationService configurationService,
                                            IAuthenticationService authenticationService,
                                            IUserDialogs dialogService,
                                            IExternalShareService shareService,
                                            IEventHub eventHub,
                                            ITopDrawerNavigationService topDrawerNavigationService,
                                            IFeatureService featureService,
                                            INavigationService navigationService,
                                            IThreadInvocationHelper threadHelper) : base(authenticationService,
                                                                                        dialogService,
                                                                                        configurationService,
                                                                                        shareService,
                                                                                        eventHub,
                                                                                        topDrawerNavigationService,
                                                                                        featureService,
                                                                                        navigationService,
                                                                                        threadHelper)
        {
            // DaysHours granularity decides how finely ReportTimeString words the report's age.
            timeSpanConverter = new TimeSpanConverter(Granularity.DaysHours);
            this.conditionsService = conditionsService;
            this.pageModel = pageModel;

            // Updates only the field and raises no change notice, so a visible abuse link is not
            // re-evaluated until something else announces ShouldShowAbuseReportLink.
            eventHub.Subscribe<AuthenticationStateChangedMessage>(msg =>
            {
                profile = authenticationService.CurrentAuthenticatedUserProfile;
            });
        }
	    
        private RidingConditionReport conditionReport;
        public RidingConditionReport ConditionReport
        {
            get => conditionReport;
            set
            {
                // object.Equals is used, so the check follows any Equals override on
                // RidingConditionReport. Setting an equal report raises no notices at all.
                if (Equals(conditionReport, value))
                    return;

                conditionReport = value;
                // All three derived properties read ConditionReport, so each is re-announced
                // whenever the report changes.
                RaisePropertyChanged(nameof(ShouldShowReportedBy));
                RaisePropertyChanged(nameof(ShouldShowAbuseReportLink));
                RaisePropertyChanged(nameof(ReportTimeString));
                RaisePropertyChanged(nameof(ConditionReport));
            }
        }

        public bool ShouldShowReportedBy
        {
            get
            {
                if (ConditionReport != null && !string.IsNullOrEmpty(ConditionReport.ReportedByRider))
                    return true;
                return false;
            }
        }

        public bool ShouldShowAbuseReportLink
        {
            get
            {
                if (ConditionReport == null)
                    return false;

                // Hides the link only from the report's own author; a guest or any other rider
                // sees it for every non-null report.
                if (profile != null)
                {
                    if (profile.RiderId.Equals(ConditionReport.ReportedByRiderId))
                        return false;
                }

                return true;
            }
        }

        public string ReportTimeString
        {
            get
            {
                if (ConditionReport == null)
                    return string.Empty;

                var reportTime = ConditionReport.ReportedTimeUTC;
                // The age is SyncTime.UtcNow minus ReportedTimeUTC; for example, a report made 26
                // hours ago gives a span of 1 day 2 hours. The converter's remaining arguments are
                // passed as null.
                var duration = SyncTime.UtcNow - reportTime;
                return (string)timeSpanConverter.Convert(duration, null, null, null);
            }
        }

        /// <summary>
        /// A guest gets only the sign-in prompt from EnsureLoggedIn and nothing more. ConfirmAction
        /// is called without await, so this task can finish before the user answers the action
        /// sheet.
        /// </summary>
        public async Task ConfirmReportAbuse()
        {
            if (await EnsureLoggedIn(StringResources.RidingConditionsPopupAbuseMustLogIn))
            {
                ConfirmAction(StringResources.ActionSheetReport,
                      StringResources.ActionSheetCancel,
                      StringResources.ActionSheetTitleReportTrailConditionAbuse,
                      string.Empty,
                      () => ReportTrailConditionAbuse(),
                      null);
            }
        }

        public override async Task OnNavigatedTo(object parameter)
        {
            await base.OnNavigatedTo(parameter);
            // The parameter must be a non-null RidingConditionReport, because the analytics
            // dictionary below reads its Condition.
            ConditionReport = (RidingConditionReport)parameter;

            // The condition is formatted with the invariant culture so the tagged value does not
            // vary with device locale.
            var d = new Dictionary<string, string>()
        {
            { "Condition", ConditionReport.Condition.ToString(CultureInfo.InvariantCulture)}
        };
            App.Localytics.TagEvent(AnalyticsEventTags.MapPage.TapConditionReport, d);

            // Re-read and re-announced explicitly because the setter may have evaluated the link
            // with an older profile. The setter also raises nothing when the same report is set
            // again.
            profile = authenticationService.CurrentAuthenticatedUserProfile;
            RaisePropertyChanged(nameof(ShouldShowAbuseReportLink));
        }

        /// <summary>
        /// Returns true only for an authenticated user. A guest gets a sign-in dialog, and the map
        /// page's login command runs if they accept. The choice is tagged either way and false is
        /// returned, so the caller stops even after login has started.
        /// </summary>
        async Task<bool> EnsureLoggedIn(string message)
        {
            if (!authenticationService.IsUserAuthenticated)
            {
                var d = new Dictionary<string, string>();

                var answer = await DialogService.ConfirmAsync(message, StringResources.PleaseSignInText, StringResources.SignInText, StringResources.GuestLoginContinueAsGuest);
                if (answer)
                {
                    d.Add("Selection", "Login");
                    pageModel.LoginCommand.Execute(null);
                }
                else
                {
                    d.Add("Selection", "Continue As Guest");
                }
                App.Localytics.TagEvent(AnalyticsEventTags.Authentication.AskToSignIn, d);
                return false;
            }

            return true;
        }

        private async Task ReportTrailConditionAbuse()
        {
            // A profile is needed to attribute the flag, so without one this logs a warning and
            // throws instead of submitting.
            if (profile == null)
            {
                this.Log().Warn("Could not submit abuse report -- RidingConditionsDrawerViewModel.ReportTrailConditionAbuse");
                throw new DalleVikException("Could not submit abuse report.");
            }

            // The rider's id goes into the report's own flag list before the service call, so it
            // is sent along with the report.
            ConditionReport.FlaggedByRiderIds.Add(profile.RiderId);

            // Any exception from the service becomes an error popup message. On success the
            // thank-you message is published, then the top map drawer is hidden.
            try
            {
                await conditionsService.ReportAbuse(ConditionReport);
                PopupThankYou();
                PageNavigationHelper.HideTopMapDrawer(eventHub);
            }
            catch (Exception)
            {
                PopupError();
            }
        }

        /// <summary>
        /// Both popups are requested only by publishing a RidingConditionsFeedbackMessage; the
        /// subscriber to that message decides how it is shown.
        /// </summary>
        void PopupThankYou()
        {
            eventHub.Publish(new RidingConditionsFeedbackMessage(RidingConditonsFeedbackPopupType.AbuseSubmitSuccess));
        }

        void PopupError()
        {
            eventHub.Publish(new RidingConditionsFeedbackMessage(RidingConditonsFeedbackPopupType.AbuseSubmitError));
        }
    }
}
