/*
 * Shows the selected vehicle's dismissed diagnostic codes. On navigation it fetches the vehicle's
 * codes with viewDismissed set and keeps only those carrying a DismissedDate. It sorts them unread
 * first and newest first within each group. Tapping a code records an analytics event and opens
 * the details page with that code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.PageModels
{
    public class DiagnosticCodesHistoryPageModel : PageModelBase
    {
        private readonly IDTCService dtcService;
        private readonly IGarageService garageService;
        private readonly INavigationService navigationService;

        private List<VehicleDiagnosticTroubleCodes> diagnosticCodes;
        public List<VehicleDiagnosticTroubleCodes> DiagnosticCodes
        {
            get => diagnosticCodes;
            set
            {
                // List equality is by reference, so assigning a new list always notifies.
                if (Equals(DiagnosticCodes, value))
                    return;

                diagnosticCodes = value;
                this.RaisePropertyChanged(nameof(DiagnosticCodes));
            }
        }

        public ICommand CodeSelectedCommand => new CommandEx<VehicleDiagnosticTroubleCodes>(NavigateToDetailsAsync);
        public ICommand BackCommand => new CommandEx(OnBackAsync);

        Lazy<Comparer<VehicleDiagnosticTroubleCodes>> dtcComparer;
        Vehicle selectedVehicle;

        public DiagnosticCodesHistoryPageModel(IDTCService dtcService,
                                               IGarageService garageService,
                                               INavigationService navigationService)
        {
            this.dtcService = dtcService;
            this.garageService = garageService;
            this.navigationService = navigationService;

            // Lazy defers building the comparer until the first sort.
            dtcComparer = new Lazy<Comparer<VehicleDiagnosticTroubleCodes>>(CreateDtcComparer);
        }

        public override async Task OnNavigatingTo(object parameter)
        {
            selectedVehicle = garageService.SelectedGarageMember as Vehicle;

            // The fetched codes are filtered and sorted before assignment, so the bound list never
            // shows them unsorted.
            DiagnosticCodes = GetSortedCodes(await dtcService.GetDtcsAsync(selectedVehicle.Vin, viewDismissed: true));

            await base.OnNavigatingTo(parameter);
        }

        List<VehicleDiagnosticTroubleCodes> GetSortedCodes(List<VehicleDiagnosticTroubleCodes> codes)
        {
            // ToList builds a new list, so the in-place Sort does not reorder the list returned by
            // the service.
            var sortedCodes = codes.Where(x => x.DismissedDate.HasValue)?.ToList() ?? new List<VehicleDiagnosticTroubleCodes>();
            sortedCodes.Sort(dtcComparer.Value);

            return sortedCodes;
        }

        async void NavigateToDetailsAsync(VehicleDiagnosticTroubleCodes diagnosticCode)
        {
            App.Localytics.TagEvent(AnalyticsEventTags.DiagnosticTroubleCodes.DTCTapped);
            await navigationService.NavigateTo<BulletinsOrDtcDetailsPageModel>(diagnosticCode);
        }

        Comparer<VehicleDiagnosticTroubleCodes> CreateDtcComparer()
        {
            return Comparer<VehicleDiagnosticTroubleCodes>.Create(Compare);
            // Unread codes sort before read ones. Within the same read state, c2 is compared to
            // c1, so a later CreationDate sorts earlier. For example, two unread codes created on
            // day 5 and day 3 order as day 5, then day 3.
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

        /// <summary>
        /// The command argument is ignored.
        /// </summary>
        private async Task OnBackAsync(object arg)
        {
            await navigationService.GoBack();
        }
    }
}
