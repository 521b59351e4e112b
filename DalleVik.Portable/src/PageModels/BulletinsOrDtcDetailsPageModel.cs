/*
 * Drives a details page that shows either a bulletin or a diagnostic trouble code, with the branch
 * chosen by the runtime type of the navigation parameter in OnNavigatingTo. Each branch fills the
 * bindable display properties and then loads preferred and nearby dealers through the dealer
 * service. The trouble-code branch also marks the code read and shows a loading dialog that
 * SetupDealers hides in its finally block. Property setters skip unchanged values before raising
 * change notifications. Commands select dealers on the map, dismiss the stored code or navigate
 * away.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using Xamarin.Forms;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Controllers;
using DalleVik.Portable.PageModels.Cells;

namespace DalleVik.Portable.PageModels
{
    public class BulletinsOrDtcDetailsPageModel : PageModelBase
    {
        private readonly IDTCService dtcService;
        private readonly IGarageService garageService;
        private readonly IDealerService dealerService;
        private readonly IMainMapController mapController;
        private readonly Acr.UserDialogs.IUserDialogs dialogService;
        private readonly INavigationService navigationService;
        /// <summary>
        /// Read only in SetupDealers, where the map camera's center serves as a fallback search
        /// location.
        /// </summary>
        private MapPageModel mapPageModel;
        /// <summary>
        /// Set only when the page is opened with a trouble code, so it stays null for bulletins;
        /// DismissDtcCommand passes it to the service.
        /// </summary>
        private VehicleDiagnosticTroubleCodes dtc;
        private string iconColarableImageSource;
        private Xamarin.Forms.Color iconColor;
        /// <summary>
        /// Starts fully opaque; the trouble-code branch sets it to 1 again explicitly.
        /// </summary>
        private double iconOpacity = 1;
        private string pageTitle;
        private string header;
        private string description;
        private string date;
        private string sourceAddress;
        private string fmi;
        private string spn;
        private string code;
        /// <summary>
        /// Starts as an empty list rather than null, so ShowDealerCommand can append to it before
        /// any dealers have loaded.
        /// </summary>
        private IEnumerable<DealerCellViewModel> preferredDealerVm = new List<DealerCellViewModel>();
        /// <summary>
        /// Starts empty, so HasNearbyDealers reads false and the header text is empty until dealers
        /// load.
        /// </summary>
        private IEnumerable<Dealer> nearbyDealers = new List<Dealer>();
        private bool isLocationEnabled;
        private View preferredDealerView;
        private bool areTroubleCodesVisible;
        private bool showDismissButton;

        public BulletinsOrDtcDetailsPageModel(IDTCService dtcService, IGarageService garageService, IDealerService dealerService, IMainMapController mapController, Acr.UserDialogs.IUserDialogs dialogService, INavigationService navigationService, MapPageModel mapPageModel)
        {
            this.dtcService = dtcService;
            this.garageService = garageService;
            this.mapController = mapController;
            this.dealerService = dealerService;
            this.dialogService = dialogService;
            this.navigationService = navigationService;
            this.mapPageModel = mapPageModel;
        }

        /// <summary>
        /// Has no access modifier, so it is private and not bindable from outside this class.
        /// </summary>
        VehicleDiagnosticTroubleCodes Dtc
        {
            get => dtc;
            set
            {
                if (Equals(dtc, value))
                {
                    return;
                }

                dtc = value;
                RaisePropertyChanged();
            }
        }

        public string IconColarableImageSource
        {
            get => iconColarableImageSource;
            private set
            {
                if (string.Equals(iconColarableImageSource, value, StringComparison.Ordinal))
                {
                    return;
                }

                iconColarableImageSource = value;
                RaisePropertyChanged();
            }
        }

        public Xamarin.Forms.Color IconColor
        {
            get => iconColor;
            private set
            {
                if (iconColor == value)
                {
                    return;
                }

                iconColor = value;
                RaisePropertyChanged();
            }
        }

        public double IconOpacity
        {
            get => iconOpacity;
            private set
            {
                if(iconOpacity == value)
                {
                    return;
                }

                iconOpacity = value;
                RaisePropertyChanged();
            }
        }

        public string PageTitle
        {
            get => pageTitle;
            private set
            {
                if (string.Equals(pageTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                pageTitle = value;
                RaisePropertyChanged();
            }
        }

        public string Header
        {
            get => header;
            private set
            {
                if (string.Equals(header, value, StringComparison.Ordinal))
                {
                    return;
                }

                header = value;
                RaisePropertyChanged();
            }
        }

        public string Description
        {
            get => description;
            private set
            {
                if (string.Equals(description, value, StringComparison.Ordinal))
                {
                    return;
                }

                description = value;
                RaisePropertyChanged();
            }
        }

        public string Date
        {
            get => date;
            private set
            {
                if (string.Equals(date, value, StringComparison.Ordinal))
                {
                    return;
                }

                date = value;
                RaisePropertyChanged();
            }
        }

        public string SourceAddress
        {
            get => sourceAddress;
            set
            {
                if (string.Equals(sourceAddress, value, StringComparison.Ordinal))
                {
                    return;
                }

                sourceAddress = value;
                RaisePropertyChanged();
            }
        }

        public string Fmi
        {
            get => fmi;
            set
            {
                if (string.Equals(fmi, value, StringComparison.Ordinal))
                {
                    return;
                }

                fmi = value;
                RaisePropertyChanged();
            }
        }

        public string Spn
        {
            get => spn;
            set
            {
                if (string.Equals(spn, value, StringComparison.Ordinal))
                {
                    return;
                }

                spn = value;
                RaisePropertyChanged();
            }
        }

        public string Code
        {
            get => code;
            set
            {
                if (string.Equals(code, value, StringComparison.Ordinal))
                {
                    return;
                }

                code = value;
                RaisePropertyChanged();
            }
        }

        public IEnumerable<DealerCellViewModel> PreferredDealerCellViewModels
        {
            get => preferredDealerVm;
            set
            {
                // Equals on sequences compares references, so any newly built sequence counts as a
                // change, even one with the same dealers.
                if (Equals(PreferredDealerCellViewModels, value))
                {
                    return;
                }

                preferredDealerVm = value;
                RaisePropertyChanged();
            }
        }

        public IEnumerable<Dealer> NearbyDealers
        {
            get => nearbyDealers;
            set
            {
                if (Equals(NearbyDealers, value))
                {
                    return;
                }

                nearbyDealers = value;
                // The header text and HasNearbyDealers are computed from this list, so bindings to
                // them are told to re-read it too.
                RaisePropertyChanged(nameof(NearbyDealersHeaderText));
                RaisePropertyChanged(nameof(HasNearbyDealers));
                RaisePropertyChanged();
            }
        }

        public bool IsLocationEnabled
        {
            get => isLocationEnabled;
            private set
            {
                if (isLocationEnabled == value)
                {
                    return;
                }

                isLocationEnabled = value;
                RaisePropertyChanged();
            }
        }

        public View PreferredDealerView
        {
            get => preferredDealerView;
            set
            {
                if (Equals(preferredDealerView, value))
                {
                    return;
                }

                preferredDealerView = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Recomputed on every read, with no stored value; the NearbyDealers setter raises the
        /// change for it.
        /// </summary>
        public string NearbyDealersHeaderText => GetNearbyDealersHeaderText();

        /// <summary>
        /// A null list reads as false, the same as an empty one.
        /// </summary>
        public bool HasNearbyDealers => NearbyDealers?.Any() ?? false;

        /// <summary>
        /// The getter always returns null, so a bound list never keeps a selection. Setting a
        /// dealer runs ShowDealerCommand. Setting null matches the getter and returns early. The
        /// change notification after a real selection makes the binding read null again.
        /// </summary>
        public Dealer SelectedDealer
        {
            get => null;
            set
            {
                if (Equals(SelectedDealer, value))
                {
                    return;
                }

                ShowDealerCommand.Execute(value);
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// A new command object is built on every access, so each dealer cell gets its own
        /// instance.
        /// </summary>
        public CommandEx ShowDealerCommand => new CommandEx(async arg =>
        {
            if (arg is Dealer dealer)
            {
                // When there are no preferred dealers, the tapped dealer becomes the only
                // preferred cell. For example, an empty list plus dealer D gives one cell for D,
                // and it is then selected on the map.
                if (Is.NullOrEmpty(PreferredDealerCellViewModels))
                {
                    var dealerCell = new DealerCellViewModel
                    {
                        Dealer = dealer,
                        ShowInfoCommand = ShowDealerCommand
                    };

                    PreferredDealerCellViewModels = PreferredDealerCellViewModels.Append(dealerCell);
                }

                await mapController.SelectOnMap(dealer);
            }
        });

        /// <summary>
        /// Navigates back only after the dismiss call has completed.
        /// </summary>
        public CommandEx DismissDtcCommand => new CommandEx(async arg =>
        {
            await dtcService.DismissSingleDtcAsync(Dtc);
            await navigationService.GoBack();
        });

        public CommandEx SearchDealerCommand => new CommandEx(arg =>
        {
            return NavigateTo<DealersSearchPageModel>();
        });

        /// <summary>
        /// The loading dialog covers the back navigation, and the finally block hides it even if
        /// GoBack throws.
        /// </summary>
        public CommandEx BackCommand => new CommandEx(async arg =>
        {
            try
            {
                dialogService.ShowLoading();
                await navigationService.GoBack();
            }
            finally
            {
                dialogService.HideLoading();
            }
        });

        public bool AreTroubleCodesVisible
        {
            get => areTroubleCodesVisible;
            private set
            {
                if (areTroubleCodesVisible == value)
                {
                    return;
                }

                areTroubleCodesVisible = value;
                RaisePropertyChanged();
            }
        }

        public bool ShowDismissButton
        {
            get => showDismissButton;
            set
            {
                if (showDismissButton == value)
                {
                    return;
                }

                showDismissButton = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Any parameter that is neither a bulletin nor a trouble code matches no case, and the
        /// page is left unpopulated.
        /// </summary>
        public override async Task OnNavigatingTo(object parameter)
        {
            switch (parameter)
            {
                case VehicleNotification vehicleNotification:
                    await SetUpVehicleNotification(vehicleNotification);

                    break;

                case VehicleDiagnosticTroubleCodes code:
                    {
                        // Stored before setup so that DismissDtcCommand has the code no matter
                        // when it runs.
                        Dtc = code;
                        await SetUpDiagnosticCode(code);
                    }
                    break;
            }
        }

        /// <summary>
        /// Shows no loading dialog itself, but SetupDealers still calls HideLoading at its end.
        /// </summary>
        private async Task SetUpVehicleNotification(VehicleNotification vehicleNotification)
        {
            PageTitle = StringResources.BulletinsDetailPageTitle;
            IconColarableImageSource = vehicleNotification.InformationIconColorableImage;
            // The icon is red while service is outstanding and turns black once IsServiceCompleted
            // is true.
            IconColor = vehicleNotification.IsServiceCompleted ? ColorPalette.Black : ColorPalette.VehicleNotificationRed;
            Header = vehicleNotification.Title;
            Description = vehicleNotification.Description;
            Date = $"{StringResources.ServiceAlertsPostedOn} {vehicleNotification.PostedDateAbbreviated}";

            await MarkBulletinRead(vehicleNotification);
            await SetupDealers();
        }

        private async Task SetUpDiagnosticCode(VehicleDiagnosticTroubleCodes code)
        {
            // The matching HideLoading happens in the finally block of SetupDealers, which runs
            // last.
            dialogService.ShowLoading(StringResources.LoadingWithDots);
            PageTitle = StringResources.DiagnosticCodeDetailsPageTitle;

            AreTroubleCodesVisible = true;
            // AreTroubleCodesVisible was just set to true, so this reduces to a null
            // DismissedDate: only codes not yet dismissed offer the dismiss button.
            ShowDismissButton = AreTroubleCodesVisible && code.DismissedDate == null;
            IconColarableImageSource = VehicleNotificationHelper.GetIconName(false, VehicleNotificationType.Safety);
            IconColor = ColorPalette.VehicleNotificationRed;
            // Resets opacity explicitly instead of relying on the field's starting value.
            IconOpacity = 1;
            Header = code.Name;
            Description = code.Description;
            Date = code.DisplayCreatedDate;
            SourceAddress = code.SourceAddress;
            Fmi = code.Fmi;
            Spn = code.Spn;
            Code = code.Code;

            await MarkDiagnosticCodeAsRead(code);
            await SetupDealers();
        }

        private async Task SetupDealers()
        {
            try
            {
                // When the current location is not set and the map camera has a center, dealers
                // are searched around that center. Otherwise SetDealers is called with a null
                // location and the service picks the origin.
                IsLocationEnabled = await dealerService.IsCurrentLocationSet(false);
                var location = mapPageModel.Mapbox?.CurrentCamera?.Center;

                if (!IsLocationEnabled && location != null)
                {
                    await SetDealers(location);
                }
                else
                {
                    await SetDealers();
                }
            }
            catch (Exception e)
            {
                Splat.LogHost.Log(this).Warn(e, "Unable to load dealers.");
            }
            finally
            {
                // Runs on both success and failure, so the dialog opened by SetUpDiagnosticCode is
                // always closed.
                dialogService.HideLoading();
            }
        }

        private async Task MarkBulletinRead(VehicleNotification notification)
        {
            await Task.CompletedTask;
        }

        private async Task MarkDiagnosticCodeAsRead(VehicleDiagnosticTroubleCodes code)
        {
            // The code is marked read only when the selected garage member is a Vehicle; for other
            // members nothing happens.
            var selectedGarageMember = garageService.SelectedGarageMember;

            if (selectedGarageMember is Vehicle vehicle)
            {
                var markedAsRead = await dtcService.MarkSingleDtcAsReadAsync(code);

                // A successful mark triggers a new request for the vehicle's trouble codes by VIN,
                // and the result is not used here.
                if (markedAsRead)
                {
                    await dtcService.GetDtcsAsync(vehicle.Vin);
                }
            }
        }

        async Task SetDealers(ILatLon location = null)
        {
            // One service call returns both lists together as a tuple.
            var (preferredDealers, nearbyDealers) = await dealerService.GetPreferredAndNearbyDealers(location);
            NearbyDealers = nearbyDealers;
            // An empty list is assigned first, so bound views see a cleared list before the new
            // cells arrive.
            PreferredDealerCellViewModels = new List<DealerCellViewModel>();
            // Select is lazy, so new DealerCellViewModel objects are created each time the
            // sequence is enumerated.
            PreferredDealerCellViewModels = preferredDealers.Select(dealer => new DealerCellViewModel
            {
                Dealer = dealer,
                ShowInfoCommand = ShowDealerCommand,
            });
        }

        /// <summary>
        /// For example, no dealers gives an empty string, one dealer gives the singular title, and
        /// three give the plural title.
        /// </summary>
        string GetNearbyDealersHeaderText()
        {
            if (Is.NullOrEmpty(NearbyDealers)) return string.Empty;

            return NearbyDealers.Count() == 1
                ? StringResources.DealersListPageNearbyDealerTitle
                : StringResources.DealersListPageNearbyDealersTitle;
        }
    }
}
