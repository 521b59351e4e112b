/*
 * Shows the selected garage vehicle's details and its RideCommandPlus subscription state, with
 * buttons that lead to managing or renewing it. OnNavigatingTo reads the selected vehicle once and
 * fills the bound properties. It also parses the telemetry firmware string into SoftwareVersion.
 * It then picks the button label, detail text and frame visibility from the first subscription's
 * status and days left. Computed properties such as IsSubscribedToRCPlus and SubscriptionDate
 * query the garage service on every read, so they follow whatever vehicle is selected at that
 * moment. Both commands stop early unless the selection is a Vehicle; one opens an external web
 * page keyed by subscription identifier, the other navigates in-app.
 */
using DalleVik.Portable.Services;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using DalleVik.Portable.Models.RideCommandPlus;
using System.Reactive.Linq;
using DalleVik.Portable.Models.DTOs.ConnectedVehicleApi.DeviceManagement;
using Splat;

namespace DalleVik.Portable.PageModels
{
    public class RideCommandPlusSubscriptionPageModel : PageModelBase
    {
        /// <summary>
        /// Upper bound, in days, of the renewal window: an ACTIVE subscription with 0 to 14 days
        /// left, both ends inclusive, gets the renew prompt in OnNavigatingTo.
        /// </summary>
        const int ExpirationDateDiffNotification = 14;

        readonly INavigationService navigationService;
        readonly IGarageService garageService;
        readonly IConnectedVehicleDeviceManagementService connectedVehicleDeviceManagementService;
        readonly IFeatureService featureService;

        string vehicleYearMakeModelCombined;
        public string VehicleYearMakeModelCombined
        {
            get { return vehicleYearMakeModelCombined; }
            set
            {
                // Ordinal comparison suppresses the notification only for an exact character
                // match; a change from null to an empty string still raises it.
                if (string.Equals(vehicleYearMakeModelCombined, value, StringComparison.Ordinal))
                {
                    return;
                }

                vehicleYearMakeModelCombined = value;
                RaisePropertyChanged(nameof(VehicleYearMakeModelCombined));
            }
        }

        string vehicleName;
        public string VehicleName
        {
            get { return vehicleName; }
            set
            {
                if (string.Equals(vehicleName, value, StringComparison.Ordinal))
                {
                    return;
                }

                vehicleName = value;
                RaisePropertyChanged(nameof(VehicleName));
            }
        }

        /// <summary>
        /// IND builds call the vehicle a bike and all others a ride; the lowercased word is
        /// substituted into the default activation text.
        /// </summary>
        public string VehicleType => AppConfig.AppSku != AppSku.IND ? StringResources.Ride.ToLower() : StringResources.Bike.ToLower();

        string subscriptionValidity;
        public string SubscriptionValidity
        {
            get { return subscriptionValidity; }
            set
            {
                if (string.Equals(subscriptionValidity, value, StringComparison.Ordinal))
                {
                    return;
                }

                subscriptionValidity = value;
                RaisePropertyChanged(nameof(SubscriptionValidity));
            }
        }

        string softwareVersion;
        public string SoftwareVersion
        {
            get { return softwareVersion; }
            set
            {
                if (string.Equals(softwareVersion, value, StringComparison.Ordinal))
                {
                    return;
                }

                softwareVersion = value;
                RaisePropertyChanged(nameof(SoftwareVersion));
            }
        }

        string updateTime;
        public string UpdateTime
        {
            get { return updateTime; }
            set
            {
                if (string.Equals(updateTime, value, StringComparison.Ordinal))
                {
                    return;
                }

                updateTime = value;
                RaisePropertyChanged(nameof(UpdateTime));
            }
        }

        /// <summary>
        /// Feature flags are queried on every read rather than cached, so bindings see the
        /// service's current answer.
        /// </summary>
        public bool IsCheckinContactsEnabled =>  featureService.IsCheckInContactsEnabled() ? true : false;

        public bool IsLocationAlertsEnabled => featureService.IsLocationAlertsEnabled() ? true : false;

        /// <summary>
        /// True only for the ORV SKU.
        /// </summary>
        public bool IsFeatureAvailable => AppConfig.AppSku == AppSku.ORV ? true : false;

        /// <summary>
        /// False when nothing is selected, when the selection is not a Vehicle, or when any link in
        /// the chain is null.
        /// </summary>
        public bool IsSubscribedToRCPlus => (garageService.SelectedGarageMember as Vehicle)?.ConnectedVehicleData?.HasValidRideCommandPlusSubscription ?? false;

        /// <summary>
        /// Formats the first subscription's period end as the full month name, a two-digit day and
        /// the year, followed by a period; null when the selection is not a Vehicle.
        /// </summary>
        public string SubscriptionDate => garageService.SelectedGarageMember is Vehicle vehicle
            ? vehicle.ConnectedVehicleData?.RideCommandPlusSubscriptions?.FirstOrDefault()?.CurrentPeriodEndDate?.ToString("MMMM dd, yyyy") + "."
            : null;

        string vehicleImage;
        public string VehicleImage
        {
            get { return vehicleImage; }
            set
            {
                if (string.Equals(vehicleImage, value, StringComparison.Ordinal))
                {
                    return;
                }

                vehicleImage = value;
                RaisePropertyChanged(nameof(VehicleImage));
            }
        }

        string buttonText;
        public string ButtonText
        {
            get { return buttonText; }
            set
            {
                if (string.Equals(buttonText, value, StringComparison.Ordinal))
                {
                    return;
                }

                buttonText = value;
                RaisePropertyChanged(nameof(ButtonText));
            }
        }


        string rcPlusSubscriptionDetailsText;
        public string RCPlusSubscriptionDetailsText
        {
            get { return rcPlusSubscriptionDetailsText; }
            set
            {
                if (string.Equals(rcPlusSubscriptionDetailsText, value, StringComparison.Ordinal))
                {
                    return;
                }

                rcPlusSubscriptionDetailsText = value;
                RaisePropertyChanged(nameof(RCPlusSubscriptionDetailsText));
            }
        }

        bool showRCPlusSubscriptionFrame;
        public bool ShowRCPlusSubscriptionFrame
        {
            get { return showRCPlusSubscriptionFrame; }
            set
            {
                if (showRCPlusSubscriptionFrame == value)
                {
                    return;
                }

                showRCPlusSubscriptionFrame = value;
                RaisePropertyChanged(nameof(ShowRCPlusSubscriptionFrame));
            }
        }

        /// <summary>
        /// A new Command is built on every read of this property. The subscription identifier is
        /// appended directly to the configured base URL. Any exception while building or opening
        /// the URL is logged and not shown to the user.
        /// </summary>
        public ICommand ManageSubscriptionCommand => new Command(async () =>
        {
            
            if (!(garageService.SelectedGarageMember is Vehicle vehicle))
            {
                return;
            }

            try
            {
                var subscription = vehicle.ConnectedVehicleData?.RideCommandPlusSubscriptions.FirstOrDefault();

                var subscriptionId = subscription?.Identifier;

                var uri = AppConfig.ManageRCPlusSubscriptionUrl + subscriptionId;

                await navigationService.NavigateToExternalUri(uri);

            }
            catch (Exception ex)
            {
                this.Log().Error($"ManageSubscriptionCommand: {ex.Message}");
            }
        });

        /// <summary>
        /// Checks the selection before delegating, so nothing navigates when no Vehicle is
        /// selected.
        /// </summary>
        public ICommand RCPlusSubscriptionCommand
        {
            get => new Command(async () =>
            {
                if (!(garageService.SelectedGarageMember is Vehicle vehicle))
                {
                    return;
                }

                await OnRCPlusSubscriptionCommandAsync();
            });
        }

        public RideCommandPlusSubscriptionPageModel(INavigationService navigationService, IGarageService garageService, IConnectedVehicleDeviceManagementService connectedVehicleDeviceManagementService, IFeatureService featureService)
        {
            this.navigationService = navigationService;
            this.garageService = garageService;
            this.connectedVehicleDeviceManagementService = connectedVehicleDeviceManagementService;
            this.featureService = featureService;
        }

        /// <summary>
        /// Fields are set only when the selection is a Vehicle; otherwise the bound properties keep
        /// whatever values they already held.
        /// </summary>
        public override Task OnNavigatingTo(object parameter)
        {
            
            if (garageService.SelectedGarageMember is Vehicle selectedVehicle)
            {
                VehicleYearMakeModelCombined = selectedVehicle.YearMakeModelCombined;
                VehicleName = selectedVehicle.Name;
                VehicleImage = selectedVehicle.PrimaryImageUrl;

                //set base subscription values
                GetVehicleFirmwareInfo(selectedVehicle);

                //default button and text
                ButtonText = StringResources.ActivateRideCommandPlusButton;
                // These defaults are set before the feature check, so with subscriptions disabled
                // the page always shows the activation prompt and the frame.
                RCPlusSubscriptionDetailsText = string.Format(StringResources.ActivateRideCommandPlusHome, VehicleType);
                ShowRCPlusSubscriptionFrame = true;

                if (!featureService.IsRideCommandPlusSubscriptionsEnabled())
                {
                    //Nothing to additionally set here
                    return Task.CompletedTask;
                }

                //set custom subscription values
                if (selectedVehicle.ConnectedVehicleData?.RideCommandPlusSubscriptions?.FirstOrDefault() is RcpSubscription subscription)
                {
                    // Days remaining before expiration, held as a double; a fraction below 1 is
                    // treated as today in the renewal branch below.
                    double days = selectedVehicle.ConnectedVehicleData.RideCommandPlusSubscriptionDaysBeforeExpiration;

                    // Branches are tried in order, with case-insensitive status checks. A trial
                    // whose status is neither ACTIVE nor EXPIRED keeps the activate label and gets
                    // the free-trial text. EXPIRED asks the user to subscribe. ACTIVE with 0 to 14
                    // days left asks the user to renew. Anything else, such as ACTIVE with 20 days
                    // left or negative days, hides the frame.
                    if (!subscription.SubscriptionStatus.IsEqualTo(SubscriptionStatusEnum.ACTIVE, StringComparison.InvariantCultureIgnoreCase) &&
                        !subscription.SubscriptionStatus.IsEqualTo(SubscriptionStatusEnum.EXPIRED, StringComparison.InvariantCultureIgnoreCase) &&
                        subscription.IsTrialPeriod)
                    {
                        ButtonText = StringResources.ActivateRideCommandPlusButton;
                        RCPlusSubscriptionDetailsText = StringResources.FreeRCPlusSubscriptionText;
                    }
                    else if (subscription.SubscriptionStatus.IsEqualTo(SubscriptionStatusEnum.EXPIRED, StringComparison.InvariantCultureIgnoreCase))
                    {
                        ButtonText = StringResources.SubscribeRideCommandPlusButton;
                        RCPlusSubscriptionDetailsText = StringResources.RCPlusExpiredText;
                    }
                    else if (subscription.SubscriptionStatus.IsEqualTo(SubscriptionStatusEnum.ACTIVE, StringComparison.InvariantCultureIgnoreCase) &&    // within 14 days of validity
                             days >= 0 && days <= ExpirationDateDiffNotification)
                    {
                        ButtonText = StringResources.RenewText;
                        // Example: days = 0.4 keeps the word for today; days = 3 gives "on " plus
                        // the month name and unpadded day of the period end, then a period.
                        var renewalDate = StringResources.Today.ToLower();
                        if (days >= 1)
                        {
                            renewalDate = "on " + subscription.CurrentPeriodEndDate?.Date.ToString("MMMM d") + ".";
                        }
                        RCPlusSubscriptionDetailsText = string.Format(StringResources.RenewRCPlusSubscriptionText, renewalDate);
                    }
                    else
                    {
                        ShowRCPlusSubscriptionFrame = false;
                    }
                }
            }
            return Task.CompletedTask;
        }

        async Task OnRCPlusSubscriptionCommandAsync()
        {
            await navigationService.NavigateTo<RideCommandPlusManageSubscriptionPageModel>();
        }

        async Task GetOperationsInventoryByVehicle(string vin)
        {
            if (string.IsNullOrEmpty(vin))
            {
                throw new ArgumentNullException(nameof(vin));
            }

            OperationInventory vehicleOperations = await connectedVehicleDeviceManagementService.GetVehicleOperations(vin);

            if (vehicleOperations != null)
            {
                SoftwareVersion = vehicleOperations.SoftwareVersion;
                UpdateTime = vehicleOperations.UpdatedTime;
            }
        }

        /// <summary>
        /// Splits the telemetry firmware string on underscores and shows its third segment followed
        /// by the full string in parentheses; strings with fewer than two segments are shown as is.
        /// Any exception, including a null firmware value reaching Split, falls back to the raw
        /// telemetry value, which may itself be null.
        /// </summary>
        void GetVehicleFirmwareInfo(Vehicle vehicle)
        {
            try
            {
                string firmwareValue = vehicle?.ConnectedVehicleData?.Telemetry?.FirmwareVersion?.Value;

                var firmwareValueParts = firmwareValue.Split('_');

                if (firmwareValueParts.Length >= 2)
                {
                    SoftwareVersion = $"{firmwareValueParts[2]} ({firmwareValue})";
                }
                else
                {
                    SoftwareVersion = firmwareValue;
                }
            }
            catch
            {
                SoftwareVersion = vehicle?.ConnectedVehicleData?.Telemetry?.FirmwareVersion?.Value;
            }
        }
    }
}
