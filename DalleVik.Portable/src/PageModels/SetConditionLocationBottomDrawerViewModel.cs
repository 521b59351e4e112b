/*
 * Drives the bottom drawer where a rider places a pin on the map and submits a riding-conditions
 * rating with an optional comment. OnNavigatedTo receives the rating, comment, starting coordinate
 * and map view model, so it must run before Initialize, which moves the camera to place the pin.
 * Running SetRatingCommand animates the marker and calls SubmitRating. SubmitRating checks the
 * profile, the rating and the pin location, sends the report, and either shows an error state or
 * closes the drawer and shows a success popup. Tab bar, drawer and marker changes are all
 * published as messages through the shared event hub.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Controllers;
using DalleVik.Portable.Exceptions;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Pages;
using DalleVik.Portable.Services;
using DalleVik.Portable.Storage;
using Splat;

namespace DalleVik.Portable.PageModels
{
    public partial class SetConditionLocationBottomDrawerViewModel : BottomDrawerViewModel, Splat.IEnableLogger
    {
        /// <summary>
        /// The pin sits this many screen units above the map's centre; a negative value means up,
        /// because screen y grows downward.
        /// </summary>
        public const int PinTranslation = -140;

        private readonly IKeyboardService keyboardService;
        private readonly ISingletonRepository<User> userRepository;
        private readonly IRidingConditionsService conditionsService;
        private readonly IRiderProfileServiceClient riderProfileServiceClient;
        private readonly ILocationService locationService;
        private readonly IAuthStateService authStateService;

        private Map.Mapbox.MapViewModel mapViewModel;
        private GeoCoordinate? startingCoordinate;
        private Xamarin.Forms.Rectangle mapViewBounds;

        public SetConditionLocationBottomDrawerViewModel(
            IKeyboardService keyboardService,
            ISingletonRepository<User> userRepository,
            IAuthStateService authStateService,
            IRidingConditionsService conditionsService,
            IRiderProfileServiceClient riderProfileServiceClient,
            ILocationService locationService,
            DeviceInformationServiceBase deviceInformationService,
            IEventHub eventHub)
            : base(deviceInformationService, eventHub)
        {
            this.keyboardService = keyboardService;
            this.userRepository = userRepository;
            this.conditionsService = conditionsService;
            this.riderProfileServiceClient = riderProfileServiceClient;
            this.locationService = locationService;

            this.eventHub = eventHub;
            this.authStateService = authStateService;
            this.PopupState = RidingConditionsPopupState.Rating;

            // Done in landscape leaves the tab bar hidden. In both orientations, it hides the
            // button bar, swaps in empty top and bottom drawers, and hides the waypoint marker.
            DoneCommand = new CommandEx(() =>
            {
                if (!IsLandscape) 
                {
                    this.eventHub.Publish(new TabBarMessage(TabBarMessageType.ShowTabBar));
                }
                
                this.eventHub.Publish(new TabBarMessage(TabBarMessageType.HideButtonBar));

                this.eventHub.Publish(new DisplayBothTopAndBottomDrawersMessage(new NoTopDrawerViewModel(), new NoBottomDrawerViewModel(this.DeviceInformationService, this.eventHub)));
                this.eventHub.Publish(new SetLocationMarkerMessage(SetLocationMarkerType.WaypointMarker, SetLocationMarkerMessageType.Hide));
            });
        }

        /// <summary>
        /// Moves through Rating, Submitting and Error. DismissErrorCommand returns it from Error to
        /// Rating so the rider can try again.
        /// </summary>
        private RidingConditionsPopupState popupState;
        public RidingConditionsPopupState PopupState
        {
            get 
            { 
                return this.popupState; 
            }
            
            set
            {
                if (this.popupState == value)
                    return;
                
                this.popupState = value;
                this.RaisePropertyChanged(nameof(this.PopupState));
            }
        }

        private string description;
        public string Description
        {
            get { return this.description; }
            set
            {
                if (string.Equals(this.description, value, StringComparison.Ordinal)) return;

                this.description = value;
                this.RaisePropertyChanged(nameof(this.Description));
            }
        }

        private string errorText;
        public string ErrorText
        {
            get { return this.errorText; }
            set
            {
                if (string.Equals(this.errorText, value, StringComparison.Ordinal)) return;

                this.errorText = value;
                this.RaisePropertyChanged(nameof(this.ErrorText));
            }
        }

        private int? rating;
        public int? Rating
        {
            get { return this.rating; }
            set
            {
                if (this.Rating == value) return;

                this.rating = value;
                this.RaisePropertyChanged(nameof(this.Rating));
            }
        }

        public CommandEx SetRatingCommand
        {
            get
            {
                // This disables the tab bar button and shows Submitting before the marker
                // animation. The 500 ms wait lets the animation play before submitting starts.
                return new CommandEx(async () =>
                {
                    this.eventHub.Publish(new TabBarMessage(TabBarMessageType.DisableButton));
                    this.PopupState = RidingConditionsPopupState.Submitting;

                    this.eventHub.Publish(new SetLocationMarkerMessage(SetLocationMarkerType.ConditionMarkerUnknown, SetLocationMarkerMessageType.Animate));
                    await Task.Delay(500);

                    _ = this.CalculateLocationOfPin();

                    await this.SubmitRating();
                });
            }
        }

        public CommandEx DismissErrorCommand
        {
            get
            {
                return new CommandEx(() =>
                {
                    this.PopupState = RidingConditionsPopupState.Rating;
                });
            }
        }

        /// <summary>
        /// Requires mapViewModel from OnNavigatedTo, because both branches use it. Without a
        /// starting coordinate, the pin is placed at the current camera centre.
        /// </summary>
        public void Initialize(Xamarin.Forms.Rectangle mapViewBounds)
        {
            this.mapViewBounds = mapViewBounds;

            if (this.startingCoordinate.HasValue)
            {
                this.MovePinToLocation(this.startingCoordinate.Value);
            }
            else
            {
                this.MovePinToLocation(this.mapViewModel.CurrentCamera.Center);
            }
        }

        /// <summary>
        /// The pin is drawn PinTranslation above the map's centre; null until the map can convert screen points.
        /// </summary>
        private ILatLon CalculateLocationOfPin() =>
            this.mapViewModel?.GetLatLonFunc?.Invoke(this.mapViewBounds.Width / 2, this.mapViewBounds.Height / 2 + PinTranslation);

        /// <summary>
        /// Centres the camera so the pin, not the centre, lands on the location.
        /// </summary>
        private void MovePinToLocation(ILatLon location)
        {
            // The camera shifts by the centre-minus-pin offset. For example, with a target
            // latitude of 10, a centre latitude of 50 and a pin latitude of 50.01, the camera
            // looks at 9.99, which puts the pin on 10. If either conversion gives null, the camera
            // centres on the location instead.
            var center = this.mapViewModel.GetLatLonFunc?.Invoke(this.mapViewBounds.Width / 2, this.mapViewBounds.Height / 2);
            var pin = this.CalculateLocationOfPin();
            this.mapViewModel.KeyTargetCamera = Map.Mapbox.CameraUpdate.LookAt(center == null || pin == null
                ? location
                : new GeoCoordinate(location.Latitude + center.Latitude - pin.Latitude, location.Longitude + center.Longitude - pin.Longitude));
        }

        public override async Task OnNavigatedTo(object parameter)
        {
            // A parameter that is not SetConditionLocationBottomDrawerViewModelArguments throws
            // InvalidCastException here.
            var openingParams = (SetConditionLocationBottomDrawerViewModelArguments)parameter;

            this.Rating = openingParams.Rating;
            this.Description = openingParams.Comment;
            this.startingCoordinate = openingParams.Coordinate;
            this.mapViewModel = openingParams.Mapbox;

            App.Localytics.TagScreen("Condition Location Bottom Drawer");
            // Listening starts here and stops in HandleDone.
            this.keyboardService.StartListening();
            await Task.Delay(0);
        }

        protected override Task HandleDone()
        {
            // Leaves both drawers empty, hides the condition marker and the button bar, and then
            // lets the base class finish closing.
            this.IsClosing = true;
            this.keyboardService.StopListening();
            PageNavigationHelper.NavigateToTopBottomMapDrawer<NoTopDrawerViewModel, NoBottomDrawerViewModel>(this.eventHub);
            this.eventHub.Publish(new SetLocationMarkerMessage(SetLocationMarkerType.ConditionMarkerUnknown, SetLocationMarkerMessageType.Hide));
            this.eventHub.Publish(new TabBarMessage(TabBarMessageType.HideButtonBar));
            
            return base.HandleDone();
        }

        private async Task SubmitRating()
        {
            // Each early exit below follows the same steps: it sets ErrorText, enters the Error
            // state, resets the marker and enables the button again, so the rider can try again.
            var riderProfile = await riderProfileServiceClient.GetRiderProfile(false).ConfigureAwait(true);
            if (riderProfile == null)
            {
                this.ErrorText = StringResources.RidingConditionsPopupErrorSubmitting;
                this.PopupState = RidingConditionsPopupState.Error;
                this.eventHub.Publish(new SetLocationMarkerMessage(SetLocationMarkerType.ConditionMarkerUnknown, SetLocationMarkerMessageType.Reset));
                this.eventHub.Publish(new TabBarMessage(TabBarMessageType.EnableButton));
                return;
            }
            else if (!this.Rating.HasValue)
            {
                this.ErrorText = StringResources.TapRatingErrorText;
                this.PopupState = RidingConditionsPopupState.Error;
                this.eventHub.Publish(new SetLocationMarkerMessage(SetLocationMarkerType.ConditionMarkerUnknown, SetLocationMarkerMessageType.Reset));
                this.eventHub.Publish(new TabBarMessage(TabBarMessageType.EnableButton));
                return;
            }

            var rating = this.Rating.Value;
            // The pin is read after the 500 ms animation in SetRatingCommand. A null result means
            // the map cannot yet convert screen points.
            var pinLocation = this.CalculateLocationOfPin();

            if (pinLocation == null)
            {
                this.ErrorText = StringResources.RidingConditionsPopupErrorSubmitting;
                this.PopupState = RidingConditionsPopupState.Error;
                this.eventHub.Publish(new SetLocationMarkerMessage(SetLocationMarkerType.ConditionMarkerUnknown, SetLocationMarkerMessageType.Reset));
                this.eventHub.Publish(new TabBarMessage(TabBarMessageType.EnableButton));
                return;
            }

            var condition = new RidingConditionReport
            {
                Condition = rating,
                GeoCoordinate = new GeoCoordinate(pinLocation),
                ReportedTime = SyncTime.UtcNow,
                Description = this.Description
            };

            UserProfileDetail details = this.authStateService.CurrentAuthenticatedUser?.Profile;
            // If the profile has no nickname and no signed-in profile exists, the report is sent
            // with no rider name or id. For example, an email of "rider@x" gives "rid", and "ab"
            // gives the whole "ab".
            if (string.IsNullOrEmpty(riderProfile.Nickname))
            {
                // Set the nickname to the first three characters of the email
                if (details != null)
                {
                    if (details.Email.Length > 3)
                        condition.ReportedByRider = details.Email.Substring(0, 3);
                    else
                        condition.ReportedByRider = details.Email.Substring(0, details.Email.Length);
                    condition.ReportedByRiderId = details.RiderId;
                }
            }
            else
            {
                condition.ReportedByRider = riderProfile.Nickname;
                if (details != null)
                    condition.ReportedByRiderId = details.RiderId;
            }

            var reported = false;
            try
            {
                await this.conditionsService.ReportCondition(condition);
                reported = true;
            }
            catch (ContentRejectedException ex)
            {
                // The reason for rejection picks the message. Any reason other than profanity or a
                // link gets the general "blocked" text.
                switch (ex.Reason)
                {
                    case ContentRejectedReasonType.ContainsProfanity:
                        this.ErrorText = StringResources.RidingConditionsReportBlockedProfanity;
                        break;
                    case ContentRejectedReasonType.ContainsLink:
                        this.ErrorText = StringResources.RidingConditionsReportBlockedUrl;
                        break;
                    default:
                        this.ErrorText = StringResources.RidingConditionsReportBlocked;
                        break;
                }

                return;
            }
            catch (ActionTooFrequentException actionTooFrequentException)
            {
                this.Log().Warn("Could not report riding conditions -- RidingConditionsPopupModel.ReportConditionCommand", actionTooFrequentException);
                // The wait time from the exception goes into the message's format placeholder, for
                // example 30 seconds.
                this.ErrorText = string.Format(StringResources.RidingConditionsReportBlockedTooFrequent, actionTooFrequentException.SecondsBeforeActionAllowed);
                return;
            }
            catch (Exception ex)
            {
                // Network failures get their own message and are not logged. Other failures are
                // logged with the exception.
                if (ex.IsNetworkException())
                {
                    this.ErrorText = StringResources.RidingConditionsReportNetworkError;
                }
                else
                {
                    this.Log().Warn(ex, "Could not report riding conditions -- RidingConditionsPopupModel.ReportConditionCommand");
                    this.ErrorText = StringResources.RidingConditionsPopupErrorSubmitting;
                }

                return;
            }
            finally
            {
                // Also runs after each catch's return, so every failure above ends in the Error
                // state, with the marker reset. The button is enabled after success too.
                if (!reported)
                {
                    this.PopupState = RidingConditionsPopupState.Error;
                    this.eventHub.Publish(new SetLocationMarkerMessage(SetLocationMarkerType.ConditionMarkerUnknown, SetLocationMarkerMessageType.Reset));
                }
                this.eventHub.Publish(new TabBarMessage(TabBarMessageType.EnableButton));
            }

            // Track rating in Localytics
            var eventData = new Dictionary<string, string>
            {
                { "Rating", rating.ToString(CultureInfo.InvariantCulture) },
                { "Has Comment", string.IsNullOrWhiteSpace(this.Description) ? "NO" : "YES" },
            };

            // The analytics event, closing the drawer and the success popup are reached only after
            // a successful report, because every catch returns.
            App.Localytics.TagEvent(AnalyticsEventTags.RidingCondition.Submitted, eventData);

            await this.HandleDone();

            // Show the confirmation popup
            this.eventHub.Publish(new RidingConditionsFeedbackMessage(RidingConditonsFeedbackPopupType.ReportSubmitSuccess));
        }
    }
}
