/*
 * Lists a vehicle's active (undismissed) diagnostic codes and lets users with the manage
 * permission clear them. Codes come in as the navigation parameter and are fetched again each time
 * the page appears. UpdateDiagnosticCodes splits them into active and dismissed, sorting the
 * active ones unread first and newest first. The clear button opens the confirmation popup, and a
 * true result makes OnNavigatingBackTo mark the codes read, dismiss them and reload. A roles
 * policy event, subscribed on navigation and removed on closing, rechecks the permission.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using RoleService.Contracts;

namespace DalleVik.Portable.PageModels
{
    public class DiagnosticCodesListPageModel : PageModelBase
    {
        private readonly IRolesService rolesService;
        private readonly INavigationService navigationService;
        private readonly IDTCService dtcService;
        private readonly IGarageService garageService;
        private readonly IUserDialogs dialogService;
        private Vehicle selectedVehicle;


        /// <summary>
        /// Created on the first sort and shared by every later GetSortedCodes call.
        /// </summary>
        Lazy<Comparer<VehicleDiagnosticTroubleCodes>> dtcComparer;

        List<VehicleDiagnosticTroubleCodes> originalCodes;

        /// <summary>
        /// Holds the codes with a DismissedDate. Only whether it is empty is used, to set
        /// ShowHistory.
        /// </summary>
        List<VehicleDiagnosticTroubleCodes> dismissedCodes;

        public ICommand CodeSelectedCommand => new CommandEx<VehicleDiagnosticTroubleCodes>(NavigateToDetailsAsync);
        public ICommand DismissAllCodesCommand => new CommandEx(ClearAllcodes);
        public ICommand NavigateToHistoryCommand => new CommandEx(NavigateToHistory);
        public ICommand BackCommand => new CommandEx(OnBackAsync);

        List<VehicleDiagnosticTroubleCodes> diagnosticCodes;
        public List<VehicleDiagnosticTroubleCodes> DiagnosticCodes
        {
            get => diagnosticCodes;
            set
            {
                if (Equals(DiagnosticCodes, value))
                    return;

                diagnosticCodes = value;
                // The clear button depends on the codes as well as CanManage, so it is recomputed
                // whenever either changes.
                UpdateShowClearCodesButtonProperty();
                this.RaisePropertyChanged(nameof(DiagnosticCodes));
            }
        }

        private bool showClearCodesButton;
        public bool ShowClearCodesButton
        {
            get => showClearCodesButton;
            set
            {
                if (showClearCodesButton == value)
                    return;

                showClearCodesButton = value;
                this.RaisePropertyChanged(nameof(ShowNoNewCodes));
                this.RaisePropertyChanged(nameof(ShowHistory));
                this.RaisePropertyChanged(nameof(ShowClearCodesButton));
            }
        }

        /// <summary>
        /// True whenever the clear button is hidden. That includes the case where unread codes
        /// exist but the user lacks the manage permission.
        /// </summary>
        public bool ShowNoNewCodes => !ShowClearCodesButton;

        bool canManage;
        public bool CanManage
        {
            get => canManage;
            set
            {
                if (canManage == value)
                    return;
                canManage = value;
                UpdateShowClearCodesButtonProperty();
                this.RaisePropertyChanged(nameof(CanManage));
            }
        }

        private bool showHistory;
        public bool ShowHistory
        {
            get => showHistory;
            set
            {
                if (showHistory == value)
                    return;

                showHistory = value;
                this.RaisePropertyChanged(nameof(ShowHistory));
            }
        }


        public DiagnosticCodesListPageModel(IRolesService rolesService,
                                            INavigationService navigationService,
                                            IDTCService dtcService,
                                            IGarageService garageService,
                                            IUserDialogs dialogService)
        {
            this.rolesService = rolesService;
            this.navigationService = navigationService;
            this.dtcService = dtcService;
            this.garageService = garageService;
            this.dialogService = dialogService;

            dtcComparer = new Lazy<Comparer<VehicleDiagnosticTroubleCodes>>(CreateDtcComparer);
        }

        public override async Task OnNavigatingTo(object parameter)
        {
            selectedVehicle = garageService.SelectedGarageMember as Vehicle;
            // The permission is checked before the codes load, and setting DiagnosticCodes later
            // recomputes the button from both.
            CanManage = await GetCanManageAsync();

            // Any other parameter type leaves the list as it was until OnAppearing fetches the
            // codes.
            if (parameter is List<VehicleDiagnosticTroubleCodes> codes)
            {
                originalCodes = codes;
                UpdateDiagnosticCodes(codes);
            }

            // Paired with the unsubscribe in OnClosing, so the handler stops once the page closes.
            rolesService.OnVehiclePolicyUpdated += RolesService_OnVehiclePolicyUpdated;

            await base.OnNavigatingTo(parameter);
        }

        public override async Task OnNavigatingBackTo(object parameter)
        {
            // Only a true popup result (Confirm) clears the codes. Each step runs only if the
            // previous one reported success, so a failed mark-as-read leaves the codes undismissed
            // and the list unchanged.
            if (parameter != null && (bool)parameter && selectedVehicle != null)
            {
                var markedAsRead = await dtcService.MarkDtcsAsReadAsync(selectedVehicle.Vin);
                if (markedAsRead)
                {
                    var dismissed = await dtcService.DismissDtcsAsync(selectedVehicle.Vin);
                    if (dismissed)
                    {
                        var updatedCodes = await dtcService.GetDtcsAsync(selectedVehicle.Vin);
                        UpdateDiagnosticCodes(updatedCodes);
                    }
                }
            }
        }

        /// <summary>
        /// Runs on every appearance, so returning from the details or history page shows fresh
        /// codes.
        /// </summary>
        public override async Task OnAppearing()
        {
            if (selectedVehicle == null)
                selectedVehicle = garageService.SelectedGarageMember as Vehicle;

            var dtcs = await dtcService.GetDtcsAsync(selectedVehicle.Vin);
            UpdateDiagnosticCodes(dtcs);
            await base.OnAppearing();
        }

        public override Task OnClosing()
        {
            rolesService.OnVehiclePolicyUpdated -= RolesService_OnVehiclePolicyUpdated;
            return base.OnClosing();
        }

        void UpdateDiagnosticCodes(List<VehicleDiagnosticTroubleCodes> codes)
        {
            // Null input gives two empty lists. For example, three codes with one dismissed give
            // dismissedCodes a count of one and two sorted active codes, and ShowHistory becomes
            // true.
            dismissedCodes = codes?.Where(x => x.DismissedDate.HasValue).ToList() ?? new List<VehicleDiagnosticTroubleCodes>();
            DiagnosticCodes = GetSortedCodes(codes?.Where(x => !x.DismissedDate.HasValue).ToList() ?? new List<VehicleDiagnosticTroubleCodes>());
            ShowHistory = dismissedCodes.Any();
        }

        List<VehicleDiagnosticTroubleCodes> GetSortedCodes(List<VehicleDiagnosticTroubleCodes> codes)
        {
            // Copies the input so the in-place Sort does not reorder the caller's list.
            var sortedCodes = codes?.ToList() ?? new List<VehicleDiagnosticTroubleCodes>();
            sortedCodes.Sort(dtcComparer.Value);

            return sortedCodes;
        }

        /// <summary>
        /// Returns false when the vehicle has no VIN or when the permission check throws, so a
        /// failure hides the clear button.
        /// </summary>
        private async Task<bool> GetCanManageAsync()
        {
            try
            {
                if (!string.IsNullOrEmpty(selectedVehicle?.Vin))
                    return await rolesService.HasPermissionAsync(selectedVehicle.Vin, "manage_vehicle_diagnostic", true);
            }
            catch { }

            return false;
        }

        void UpdateShowClearCodesButtonProperty()
        {
            // The button needs at least one code with a null ReadDate plus the manage permission.
            // Null DiagnosticCodes count as having no unread codes.
            var unReadCodesExist = DiagnosticCodes?.Any(code => code.ReadDate == null) ?? false;
            ShowClearCodesButton = unReadCodesExist && CanManage;
        }

        /// <summary>
        /// Policy updates for other vehicles are ignored. Otherwise the permission is queried
        /// again, which updates the button through CanManage.
        /// </summary>
        private async void RolesService_OnVehiclePolicyUpdated(object sender, VehiclePolicyContract e)
        {
            if (e.Vin != selectedVehicle?.Vin)
                return;

            CanManage = await GetCanManageAsync();
        }

        Comparer<VehicleDiagnosticTroubleCodes> CreateDtcComparer()
        {
            return Comparer<VehicleDiagnosticTroubleCodes>.Create(Compare);
            // Same ordering as the history page: unread first, and newest first within each read
            // state.
            int Compare(VehicleDiagnosticTroubleCodes c1, VehicleDiagnosticTroubleCodes c2)
            {
                if (!c1.IsRead && !c2.IsRead)
                    return c2.CreationDate.CompareTo(c1.CreationDate);

                if (!c1.IsRead)
                    return -1;

                if (!c2.IsRead)
                    return 1;

                return c2.CreationDate.CompareTo(c1.CreationDate);
            }
        }

        async void NavigateToDetailsAsync(VehicleDiagnosticTroubleCodes diagnosticCode)
        {
            App.Localytics.TagEvent(AnalyticsEventTags.DiagnosticTroubleCodes.DTCTapped);
            await navigationService.NavigateTo<BulletinsOrDtcDetailsPageModel>(diagnosticCode);
        }

        /// <summary>
        /// Only records the event and opens the confirmation popup. The clearing itself happens in
        /// OnNavigatingBackTo when the popup returns true.
        /// </summary>
        async Task ClearAllcodes()
        {
            App.Localytics.TagEvent(AnalyticsEventTags.DiagnosticTroubleCodes.DTCMarkAllRead);
            await navigationService.NavigateToPopup<DiagnosticCodesClearPopupPageModel>();
        }

        async void NavigateToHistory()
        {
            // No codes are passed along, because the history page fetches its own dismissed codes.
            await navigationService.NavigateTo<DiagnosticCodesHistoryPageModel>();
        }

        private async Task OnBackAsync(object arg)
        {
            await navigationService.GoBack();
        }
    }
}
