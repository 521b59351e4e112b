/*
 * Fills a subscription screen for the vehicle selected in the garage service and shows
 * subscription details from a CMS entry. OnNavigatingTo copies the vehicle's name and
 * year-make-model, builds a firmware string from its telemetry, sets the validity text, then
 * awaits the CMS load into the injected content model. The HTML is therefore ready only after that
 * load finishes. The manage command pushes the manage-subscription page model. Every displayed
 * value goes through a property that raises PropertyChanged only when the value actually changes.
 */
using DalleVik.Portable.Services;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels.Cms;
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using DalleVik.Portable.Models.RideCommandPlus;
using DalleVik.Portable.Models.DTOs.ConnectedVehicleApi.DeviceManagement;

namespace DalleVik.Portable.PageModels
{
    /// <summary>
    /// Subscription screen variant whose details come from a CMS entry instead of the subscription
    /// status.
    /// </summary>
    public class RideCommandPlusSubscriptionPageOldModel : PageModelBase
    {
        /// <summary>
        /// Injected once in the constructor; connectedVehicleDeviceManagementService is read only
        /// by GetOperationsInventoryByVehicle.
        /// </summary>
        readonly INavigationService navigationService;
        readonly IGarageService garageService;
        readonly IConnectedVehicleDeviceManagementService connectedVehicleDeviceManagementService;
        readonly IFeatureService featureService;

        /// <summary>
        /// Backing field for ManageSubscriptionCommand; stays null until the property is first
        /// read.
        /// </summary>
        CommandEx manageSubscriptionCommand;

        string vehicleYearMakeModelCombined;
        public string VehicleYearMakeModelCombined
        {
            get { return vehicleYearMakeModelCombined; }
            set
            {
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
        /// Created on first read and cached, so every binding gets the same command instance.
        /// </summary>
        public CommandEx ManageSubscriptionCommand => manageSubscriptionCommand ?? (manageSubscriptionCommand = new CommandEx(OnManageSubscriptionCommandAsync));

        /// <summary>
        /// Compared with Equals, so assigning the same content model again raises no change
        /// notification.
        /// </summary>
        IHtmlCmsContentViewModel htmlContent;
        public IHtmlCmsContentViewModel HtmlContent
        {
            get { return htmlContent; }
            set
            {
                if (Equals(htmlContent, value))
                {
                    return;
                }

                htmlContent = value;
                RaisePropertyChanged(nameof(HtmlContent));
            }
        }

        /// <summary>
        /// CMS entry id passed to LoadByCmsIdAsync on every navigation to this page.
        /// </summary>
        string contentToShow = "14ElCaa9OpV0tRCDznLHoZ";

        public RideCommandPlusSubscriptionPageOldModel(IRideCommandPlusSubscriptionCmsContentViewModel htmlContent, INavigationService navigationService, 
            IGarageService garageService, IConnectedVehicleDeviceManagementService connectedVehicleDeviceManagementService, IFeatureService featureService)
        {
            // Assigned through the property so PropertyChanged fires for the injected content
            // model.
            HtmlContent = htmlContent;
            this.navigationService = navigationService;
            this.garageService = garageService;
            this.connectedVehicleDeviceManagementService = connectedVehicleDeviceManagementService;
            this.featureService = featureService;
        }

        /// <summary>
        /// Vehicle fields are filled only when a Vehicle is selected. The validity text and the CMS
        /// load run in every case.
        /// </summary>
        public override async Task OnNavigatingTo(object parameter)
        {
            // With any other garage member, or none, the vehicle fields keep whatever values they
            // already hold.
            if (garageService.SelectedGarageMember is Vehicle selectedVehicle)
            {
                VehicleYearMakeModelCombined = selectedVehicle.YearMakeModelCombined;
                VehicleName = selectedVehicle.Name;
                
                GetVehicleFirmwareInfo(selectedVehicle);
            }

            // No end date is looked up here, so the validity text always shows this placeholder.
            string subscriptionEndDate = "--";

            // string.Format inserts the placeholder into the resource text; when the result
            // matches the current value, the setter raises nothing.
            SubscriptionValidity = string.Format(StringResources.RCPlusSubscriptionDurationFull, subscriptionEndDate);

            // load content from CMS!
            await HtmlContent.LoadByCmsIdAsync(contentToShow);
        }

        /// <summary>
        /// Passes no navigation parameters to the manage page; the command's task completes once
        /// the navigation has been awaited.
        /// </summary>
        async Task OnManageSubscriptionCommandAsync()
        {
            await navigationService.NavigateTo<RideCommandPlusManageSubscriptionPageModel>();
        }

        /// <summary>
        /// A null or empty VIN throws ArgumentNullException before any service call. A null
        /// inventory leaves SoftwareVersion and UpdateTime as they were. Otherwise both are
        /// overwritten, which replaces the firmware string built from telemetry.
        /// </summary>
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
        /// Same parsing as the newer model. Any exception falls back to the raw telemetry value,
        /// which may be null.
        /// </summary>
        void GetVehicleFirmwareInfo(Vehicle vehicle)
        {
            try
            {
                string firmwareValue = vehicle?.ConnectedVehicleData?.Telemetry?.FirmwareVersion?.Value;

                // Split throws when the telemetry chain yields null, and the catch then assigns
                // that same null.
                var firmwareValueParts = firmwareValue.Split('_');

                if (firmwareValueParts.Length >= 2)
                {
                    // For a value such as "x_y_z" the parts are x, y and z, so the display becomes
                    // "z (x_y_z)".
                    SoftwareVersion = $"{firmwareValueParts[2]} ({firmwareValue})";
                }
                else
                {
                    // A value with no underscore splits into one part and is shown unchanged.
                    SoftwareVersion = firmwareValue;
                }
            }
            catch
            {
                // Reads the value again through the same null-conditional chain, because
                // firmwareValue is scoped to the try block and cannot be used here.
                SoftwareVersion = vehicle?.ConnectedVehicleData?.Telemetry?.FirmwareVersion?.Value;
            }
        }
    }
}
