/*
 * Drives the popup where a rider rates current riding conditions, optionally adds a comment and a
 * location, and submits the report. Navigation supplies an optional coordinate and a callback.
 * Submission fetches the rider profile, builds a RidingConditionReport and sends it through the
 * conditions service. Each failure is mapped to an error message and the Error state, which also
 * swaps the displayed title. On success it tags analytics, runs the callback and closes with a
 * published ReportSubmitSuccess feedback message; the other commands close without submitting,
 * hand off to a location selector, or turn off automatic prompting.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Acr.UserDialogs;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Exceptions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Pages;
using DalleVik.Portable.Services;
using DalleVik.Portable.Storage;
using Splat;
using Xamarin.Forms;

namespace DalleVik.Portable.PageModels
{
    public class RidingConditionsPopupModel : PopupPageModelBase, IEnableLogger
    {
        private readonly ILocationService locationService;
        private readonly IRidingConditionsService conditionsService;
        private readonly IAuthStateService authStateService;
        private readonly ISingletonRepository<User> userRepository;

        private readonly IRiderProfileServiceClient riderProfileServiceClient;
        private readonly IUserDialogs dialogService;
        private readonly IKeyboardService keyboardService;
        private readonly IEventHub eventHub;

        /// <summary>
        /// Cached so ReportConditionCommand returns the same instance on every read, unlike the
        /// other commands, which are rebuilt on each get.
        /// </summary>
        private CommandEx reportConditionCommand;

        private string title;

        private RiderProfile riderProfile;

        private string description;

        private int? rating;

        /// <summary>
        /// Null until a usable coordinate arrives from navigation or, at submit time, from the
        /// location service; once filled, later submissions from this instance reuse it.
        /// </summary>
        private GeoCoordinate? coordinates;

        /// <summary>
        /// Optional callback from the navigation arguments, run after a successful submission just
        /// before the popup closes.
        /// </summary>
        private Action afterSubmittedAction;

        private RidingConditionsPopupState popupState;

        private string errorText;

        public RidingConditionsPopupModel(
            ILocationService locationService,
            IRidingConditionsService conditionsService,
            ISingletonRepository<User> userRepository,
            IAuthStateService authStateService,
            IRiderProfileServiceClient riderProfileServiceClient,
            IUserDialogs dialogService,
            IKeyboardService keyboardService,
            IEventHub eventHub)
        {
            this.authStateService = authStateService;
            this.locationService = locationService;
            this.conditionsService = conditionsService;
            this.userRepository = userRepository;
            this.riderProfileServiceClient = riderProfileServiceClient;
            this.dialogService = dialogService;
            this.keyboardService = keyboardService;
            this.eventHub = eventHub;
        }

        public event EventHandler ConditionReportSubmitButtonTappedEvent;
        public event EventHandler ConditionReportPopupClosedEvent;

        /// <summary>
        /// Order of steps: notify listeners, enter Submitting, load the rider profile, check the
        /// rating, resolve the location, then build and send the report. On success it tags
        /// analytics, runs the callback and closes. Each handled failure sets ErrorText before
        /// switching PopupState to Error and returns, so the popup stays open.
        /// </summary>
        public CommandEx ReportConditionCommand => this.reportConditionCommand ??= new CommandEx(async (r) =>
        {
            if (this.ConditionReportSubmitButtonTappedEvent != null)
            {
                this.ConditionReportSubmitButtonTappedEvent(this, EventArgs.Empty);
            }

            this.PopupState = RidingConditionsPopupState.Submitting;

#pragma warning disable AZC0107 // DO NOT call public async methods within using Polly.
            var riderProfileRetrieved = await this.riderProfileServiceClient.GetRiderProfile();
#pragma warning restore AZC0107 // DO NOT call public async methods within using Polly.
            // The profile call does not throw, so a null result is the only failure signal
            // here.
            if (riderProfileRetrieved == null)
            {
                this.ErrorText = StringResources.RidingConditionsPopupErrorSubmitting;
                this.PopupState = RidingConditionsPopupState.Error;
                return;
            }

            this.riderProfile = riderProfileRetrieved;

            // Precondition: Rating must be set; a null rating throws a DalleVikException while the
            // state is still Submitting.
            if (this.Rating == null)
            {
                throw new DalleVikException("Could not submit trail condition - no rating provided.");
            }

            var rating = (int)this.Rating;

            // A coordinate from navigation takes priority; otherwise the device's current location
            // is read now and stored in the field.
            if (this.coordinates == null)
            {
                this.coordinates = new GeoCoordinate(this.locationService.GetCurrentLocation());
            }

            var riderPosition = new RidingConditionReport
            {
                Condition = rating,
                GeoCoordinate = (GeoCoordinate)this.coordinates,
                ReportedTime = SyncTime.UtcNow,
                Description = this.Description,
            };

            // Null when no user is authenticated, in which case no rider id is attached to the
            // report.
            var currentUser = this.authStateService.CurrentAuthenticatedUser?.Profile;

            // The reporter name is the profile nickname when one exists. Otherwise it is the first
            // three characters of the signed-in user's email, so "abcdef" gives "abc" and "ab"
            // stays "ab". With no nickname and no signed-in user, the report carries neither a
            // name nor an id.
            if (string.IsNullOrEmpty(this.riderProfile.Nickname))
            {
                if (currentUser != null)
                {
                    riderPosition.ReportedByRider = currentUser.Email.Length > 3 ? currentUser.Email.Substring(0, 3) : currentUser.Email.Substring(0, currentUser.Email.Length);
                    riderPosition.ReportedByRiderId = currentUser.RiderId;
                }
            }
            else
            {
                riderPosition.ReportedByRider = this.riderProfile.Nickname;
                if (currentUser != null)
                {
                    riderPosition.ReportedByRiderId = currentUser.RiderId;
                }
            }

            // Failures are handled from most to least specific. A content rejection maps its
            // reason to a profanity, link or generic blocked message. Rate limiting logs a warning
            // and puts the wait into the message. Network errors get their own message without
            // logging, and anything else is logged and shown as a generic submit error.
            try
            {
                await this.conditionsService.ReportCondition(riderPosition);
            }
            catch (DalleVik.Portable.Exceptions.ContentRejectedException crex)
            {
                switch (crex.Reason)
                {
                    case ContentRejectedReasonType.ContainsProfanity:
#pragma warning disable ASBABP104 // DO NOT use hardcoded string literals. Use Resource Strings.
                        this.ErrorText = StringResources.RidingConditionsReportBlockedProfanity;
#pragma warning restore ASBABP104 // DO NOT use hardcoded string literals. Use Resource Strings.
                        break;
                    case ContentRejectedReasonType.ContainsLink:
#pragma warning disable ASBABP104 // DO NOT use hardcoded string literals. Use Resource Strings.
                        this.ErrorText = StringResources.RidingConditionsReportBlockedUrl;
#pragma warning restore ASBABP104 // DO NOT use hardcoded string literals. Use Resource Strings.
                        break;
                    default:
#pragma warning disable ASBABP104 // DO NOT use hardcoded string literals. Use Resource Strings.
                        this.ErrorText = StringResources.RidingConditionsReportBlocked;
#pragma warning restore ASBABP104 // DO NOT use hardcoded string literals. Use Resource Strings.
                        break;
                }

                this.PopupState = RidingConditionsPopupState.Error;

                return;
            }
            catch (ActionTooFrequentException atfEx)
            {
#pragma warning disable AZC0070 // DO NOT use non-constant logger templates.
                this.Log().Warn($"Could not report riding conditions -- {nameof(RidingConditionsPopupModel)}.{nameof(this.ReportConditionCommand)}", new object[] { atfEx });
#pragma warning restore AZC0070 // DO NOT use non-constant logger templates.

                // The seconds until another report is allowed fill the format placeholder of the
                // resource string.
                this.ErrorText = string.Format(StringResources.RidingConditionsReportBlockedTooFrequent, atfEx.SecondsBeforeActionAllowed);

                this.PopupState = RidingConditionsPopupState.Error;

                return;
            }
            catch (Exception ex)
            {
                if (ex.IsNetworkException())
                {
                    this.ErrorText = StringResources.RidingConditionsReportNetworkError;

                    this.PopupState = RidingConditionsPopupState.Error;

                    return;
                }

                this.Log().Warn(ex, $"Could not report riding conditions -- {nameof(RidingConditionsPopupModel)}.{nameof(this.ReportConditionCommand)}");

                this.ErrorText = StringResources.RidingConditionsPopupErrorSubmitting;

                this.PopupState = RidingConditionsPopupState.Error;

                return;
            }

            // Only the numeric rating and whether a non-blank comment exists go to analytics, not
            // the comment text itself.
            var analyticsDictionairy = new Dictionary<string, string>
            {
                { "Rating", rating.ToString(CultureInfo.InvariantCulture) },
                { "Has Comment", string.IsNullOrWhiteSpace(this.Description) ? "NO" : "YES" },
            };

            App.Localytics.TagEvent(AnalyticsEventTags.RidingCondition.Submitted, analyticsDictionairy);

            if (this.afterSubmittedAction != null)
            {
                this.afterSubmittedAction();
            }
            // Passing true publishes the ReportSubmitSuccess feedback message before the keyboard
            // listening stops and the popup closes.
            this.ClosePopup(true);
        });

        /// <summary>
        /// Publishes the current rating and comment for the location selector, then closes with the
        /// parameterless ClosePopup, so no feedback message is published.
        /// </summary>
        public CommandEx SetLocationCommand => new CommandEx(() =>
        {
            this.eventHub.Publish(new ShowRidingConditionsLocationSelectorMessage(this.Rating, this.Description));

            this.ClosePopup();
        });

        /// <summary>
        /// Raises the closed event and tags a no-submission analytics event; ClosePopup(false)
        /// stops keyboard listening without publishing a feedback message.
        /// </summary>
        public CommandEx CloseButtonCommand => new CommandEx(() =>
        {
            if (this.ConditionReportPopupClosedEvent != null)
            {
                this.ConditionReportPopupClosedEvent(this, EventArgs.Empty);
            }
            App.Localytics.TagEvent(AnalyticsEventTags.RidingCondition.PopupClosedWithoutSubmission);
            this.ClosePopup(false);
        });

        /// <summary>
        /// Title also gets a change notification because its getter depends on this state.
        /// </summary>
        public RidingConditionsPopupState PopupState
        {
            get => this.popupState;

            set
            {
                if (this.popupState == value)
                {
                    return;
                }

                this.popupState = value;
                this.RaisePropertyChanged(nameof(Title));
                this.RaisePropertyChanged();
            }
        }

        public string Title
        {
            get
            {
                // In the Error state the upper-cased error page title replaces the stored title,
                // which is kept and shown again once the state leaves Error.
                if (this.popupState == RidingConditionsPopupState.Error)
                {
                    return StringResources.RidingConditionsErrorPageTitle.ToUpper();
                }

                return this.title;
            }

            set
            {
                if (string.Equals(this.title, value, StringComparison.Ordinal)) return;

                this.title = value;
                this.RaisePropertyChanged();
            }
        }

        public string Description
        {
            get => this.description;

            set
            {
                if (string.Equals(this.description, value, StringComparison.Ordinal)) return;

                this.description = value;
                // SetLocationCommand is re-announced here and in Rating's setter so bindings fetch
                // a fresh command instance after the comment or rating changes.
                this.RaisePropertyChanged(nameof(SetLocationCommand));
                this.RaisePropertyChanged();
            }
        }

        public int? Rating
        {
            get => this.rating;

            set
            {
                if (Nullable.Equals(this.Rating, value)) return;

                this.rating = value;
                this.RaisePropertyChanged(nameof(SetLocationCommand));
                this.RaisePropertyChanged();
            }
        }

        public string ErrorText
        {
            get => this.errorText;

            // Only the submit command sets the error text. Dismissing the error does not clear it,
            // and the next failure overwrites it.
            private set
            {
                if (string.Equals(this.errorText, value, StringComparison.Ordinal)) return;

                this.errorText = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Enters Submitting while saving. The preference is written and automatic prompting turned
        /// off only when a stored user exists, but the analytics tag, the five-second re-enable
        /// toast and the close happen either way.
        /// </summary>
        public CommandEx DoNotAskAgainCommand => new CommandEx(async () =>
        {
            this.PopupState = RidingConditionsPopupState.Submitting;
#pragma warning disable AZC0107 // DO NOT call public async methods within using Polly.
            var user = await this.userRepository.Get().ConfigureAwait(true);
#pragma warning restore AZC0107 // DO NOT call public async methods within using Polly.
            if (user != null)
            {
#pragma warning disable AZC0107 // DO NOT call public async methods within using Polly.
                await this.userRepository.Upsert(x => x.HasDisabledAutoRidingConditionsPrompt = true).ConfigureAwait(true);
#pragma warning restore AZC0107 // DO NOT call public async methods within using Polly.
                this.conditionsService.AutoPrompt = false;
            }

            App.Localytics.TagEvent(AnalyticsEventTags.RidingCondition.PopupDoNotAskAgainSelected);

            var toastConfig = new ToastConfig(StringResources.RidingConditionsPopupReenableInstructions);
            toastConfig.SetDuration(TimeSpan.FromSeconds(5));
            this.dialogService.Toast(toastConfig);

            this.ClosePopup(false);
        });

        /// <summary>
        /// Going back to Rating keeps the entered rating and comment, so the rider can retry
        /// without re-entering them.
        /// </summary>
        public CommandEx DismissErrorCommand => new CommandEx(() => this.PopupState = RidingConditionsPopupState.Rating);

        protected override Task OnNavigatedTo(PageModelNavigationEventArgs navEventArgs)
        {
            // Without RidingConditionsPopupArguments nothing is set up: no opened message, no
            // keyboard listening and no analytics tag.
            if (!(navEventArgs.Parameter is RidingConditionsPopupArguments navigationArgs))
            {
                return Task.CompletedTask;
            }

            this.eventHub.Publish(new NavigatedToRidingConditionsPopupMessage());

            this.keyboardService.StartListening();

#pragma warning disable AZC0107 // DO NOT call public async methods within using Polly.
            // A (0, 0) coordinate counts as no coordinate, so the location is then read from the
            // device at submit time.
            if (navigationArgs.Coordinate != null &&
                !navigationArgs.Coordinate.Equals(new GeoCoordinate(0, 0)))
            {
                this.coordinates = navigationArgs.Coordinate;
            }

            // A null callback leaves any previously stored callback in place.
            if (navigationArgs.AfterSubmittedAction != null)
            {
                this.afterSubmittedAction = navigationArgs.AfterSubmittedAction;
            }

            App.Localytics.TagEvent(AnalyticsEventTags.RidingCondition.PopupOpened);
#pragma warning restore AZC0107 // DO NOT call public async methods within using Polly.
            return Task.Delay(0);
        }

        /// <summary>
        /// Shared close path for submit, close and do-not-ask-again. It publishes the success
        /// feedback message only when a report was submitted, stops the keyboard listening started
        /// in OnNavigatedTo, then calls the base close.
        /// </summary>
        private void ClosePopup(bool reportSubmitted)
        {
            if (reportSubmitted)
            {
                this.eventHub.Publish(new RidingConditionsFeedbackMessage(RidingConditonsFeedbackPopupType.ReportSubmitSuccess));
            }
            this.keyboardService.StopListening();

            this.ClosePopup();
        }
    }
}
