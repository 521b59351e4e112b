/*
 * Builds the delete-account confirmation popup. On opening, it collects counts of the rider's
 * stored data into a list of short lines for the popup to show. The Delete command sends the
 * deletion request as feedback, closes the popup, alerts, logs out and returns to Home. Cancel
 * only closes the popup.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Plugin.Fingerprint.Abstractions;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.Collections;
using DalleVik.Portable.Services.V2;
using IPlannedRideService = DalleVik.Portable.Services.V2.IPlannedRideService;
using Splat;
using Xamarin.Forms;

namespace DalleVik.Portable.PageModels
{
    public class DeleteAccountConfirmPopupPageModel : PageModelBase
    {
        private readonly IFeedbackServiceClient feedbackServiceClient;
        private readonly EmailHelper emailHelper;
        private readonly INavigationService navigationService;
        private readonly IUserDialogs dialogService;
        /// <summary>
        /// The garage, ride, planned-ride, waypoint, geofence and collection services are used only
        /// to count data for the summary.
        /// </summary>
        private readonly IGarageService garageService;
        private readonly IRideService rideService;
        private readonly IPlannedRideService plannedRideService;
        private readonly IWaypointService waypointService;
        private readonly IGeofenceService geofenceService;
        private readonly ICollectionService collectionService;
        private readonly IAuthenticationService authenticationService;

        private FormattedString userSummaryData;
        /// <summary>
        /// Stays null until CreateUserDataSummary succeeds, and keeps its earlier value if a later
        /// build fails.
        /// </summary>
        private List<string> userSummaryDataList;
        private CommandEx deleteCommand;
        private CommandEx cancelCommand;

        public FormattedString UserSummaryData
        {
            get => userSummaryData;
            set
            {
                if (Equals(userSummaryData, value))
                {
                    return;
                }

                userSummaryData = value;
                RaisePropertyChanged(nameof(UserSummaryData));
            }
        }

        public List<string> UserSummaryDataList
        {
            get => userSummaryDataList;
            set
            {
                // Lists compare by reference, so assigning a newly built list always notifies,
                // even if its contents are unchanged.
                if (Equals(UserSummaryDataList, value))
                {
                    return;
                }

                userSummaryDataList = value;
                RaisePropertyChanged(nameof(UserSummaryDataList));
            }
        }

        /// <summary>
        /// Both commands are created on first access and then reused, so bindings always see the
        /// same instance.
        /// </summary>
        public CommandEx DeleteCommand => deleteCommand ?? (deleteCommand = new CommandEx(DeleteAccountAsync));

        public CommandEx CancelCommand => cancelCommand ?? (cancelCommand = new CommandEx(NavigateBackAsync));

        public DeleteAccountConfirmPopupPageModel(INavigationService navigationService, IFeedbackServiceClient feedbackServiceClient, IUserDialogs dialogService,
                                                  EmailHelper emailHelper, IFingerprint fingerprint, IAuthenticationService authenticationService,
                                                  IGarageService garageService, IRideService rideService, IPlannedRideService plannedRideService,
                                                  IWaypointService waypointService, IGeofenceService geofenceService, ICollectionService collectionService)
        {
            this.feedbackServiceClient = feedbackServiceClient;
            this.emailHelper = emailHelper;
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.garageService = garageService;
            this.rideService = rideService;
            this.plannedRideService = plannedRideService;
            this.waypointService = waypointService;
            this.geofenceService = geofenceService;
            this.collectionService = collectionService;
            this.authenticationService = authenticationService;
        }

        public override async Task OnNavigatingTo(object parameter)
        {
            // The summary is built before the popup appears, so the counts reflect data at the
            // moment of opening.
            await base.OnNavigatingTo(parameter);
            await CreateUserDataSummary();
        }

        /// <summary>
        /// The deletion is only requested here, as a feedback entry with the DeleteAccount
        /// category. Order matters: the popup closes before the alert, and logout comes before
        /// returning to Home. If Post throws, nothing after it runs and the rider stays logged in.
        /// </summary>
        private async Task DeleteAccountAsync()
        {
            // A single selected DeleteAccount category is what marks this feedback as a deletion
            // request.
            var feedbackCategories = new ObservableCollection<FeedbackCategory>
            {
                new FeedbackCategory(FeedbackCategoryType.DeleteAccount) { IsSelected = true }
            };
            // Contact and device details come from emailHelper, so the request carries the rider's
            // email and phone without asking for them.
            var feedback = new Feedback
            {
                AppInfo = emailHelper.AppInfoFormatted,
                DeviceInfo = emailHelper.DeviceInfoFormatted,
                Email = emailHelper.UserEmail,
                Phone = emailHelper.UserPhone,
                Description = "DeleteAccount",
                FeedbackCategories = feedbackCategories,
            };
            await feedbackServiceClient.Post(feedback);
            // Closes the popup itself, so the alert below appears on the page underneath.
            await NavigateBackAsync();

            await dialogService.AlertAsync(
                StringResources.DeleteAccountSuccessText,
                StringResources.DeleteAccountConfirmTitle);
            // Logout happens after the alert, so the rider sees the confirmation while still on
            // the account stack.
            await authenticationService.Logout(true, true, false);
            // Returns to Home only after logout has completed, so Home is shown with the rider
            // logged out.
            await navigationService.GoBackTo<HomePageModel>();
        }

        private async Task NavigateBackAsync()
        {
            await navigationService.GoBack();
        }

        private async Task CreateUserDataSummary()
        {
            try
            {
                // The loading indicator is shown inside the try, so the finally block hides it
                // even when a service call throws.
                dialogService.ShowLoading(StringResources.LoadingWithDots);
                // The four loads run one after another. The first failure skips the rest and goes
                // to the catch, so no partial list is assigned.
                var routes = await plannedRideService.Get();
                var wayPoints = await waypointService.GetLocalWaypoints();
                var geofence = await geofenceService.GetGeofences();
                var collections = await collectionService.GetCollections();
                // Each line is a count followed by a label. For example, a garage holding two
                // Vehicle members gives "2 " plus the vehicles text. OfType keeps only garage
                // members that are Vehicle instances. Four labels are lowercased; the vehicles and
                // areas labels are used as they stand.
                UserSummaryDataList = new List<string>
                {
                    $"{garageService.GarageMembers.OfType<Vehicle>().ToList().Count} {StringResources.DeleteAccountVehiclesText}",
                    $"{rideService.RideRecordings.Count()} {StringResources.TrackedRides.ToLower()}",
                    $"{routes.Count()} {StringResources.RoutesText.ToLower()}",
                    $"{wayPoints.Count()} {StringResources.SavedPlaces.ToLower()}",
                    $"{geofence.Count()} {StringResources.AreasAnd}",
                    $"{collections.Count()} {StringResources.CollectionsText.ToLower()}"
                };
            }
            catch (Exception ex)
            {
                // Failure is only logged, so the popup still opens and Delete still works, but the
                // summary list is empty or stale.
                this.Log().Warn(ex, "Unable to create user data summary.");
            }
            finally
            {
                // Runs on success and on failure, so the loading overlay never stays over the
                // popup.
                dialogService.HideLoading();
            }
        }
    }
}
