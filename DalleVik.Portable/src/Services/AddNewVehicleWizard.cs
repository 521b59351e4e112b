using System;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;

namespace DalleVik.Portable.Services
{
    /// <summary>
    /// Offers a display's VIN that the garage lacks: during a manual scan it goes straight to the add-vehicle
    /// pages through AddVehicleEvent; otherwise the user is asked first (a disconnect closes the question), and a
    /// yes with no add-vehicle page listening opens the vehicle details page.
    /// </summary>
    public class AddNewVehicleWizard : IAddNewVehicleWizard
    {
        private readonly IGarageService garageService;
        private readonly IUserDialogs dialogs;
        private readonly INavigationService navigationService;
        private CancellationTokenSource question;

        public event EventHandler<Vehicle> AddVehicleEvent;

        public bool IsManuallyScanningForVehicle { get; set; }

        public AddNewVehicleWizard(IGarageService garageService, IUserDialogs dialogs, INavigationService navigationService)
        {
            this.garageService = garageService;
            this.dialogs = dialogs;
            this.navigationService = navigationService;
        }

        public void HasDisconnected() => question?.Cancel();

        public async Task AskToAddVehicleIfNotExistsInGarage(string vin)
        {
            if (string.IsNullOrEmpty(vin) || await garageService.GetVehicleByVIN(vin) != null)
                return;
            var vehicle = new Vehicle { Vin = vin };
            if (!IsManuallyScanningForVehicle)
            {
                question?.Cancel();
                question = new CancellationTokenSource();
                if (!await dialogs.ConfirmAsync(vin, StringResources.AddVehicleButton, StringResources.Yes, cancelToken: question.Token))
                    return;
                if (AddVehicleEvent == null)
                {
                    await navigationService.NavigateTo<AddOrEditVehicleDetailsPageModel>(new AddVehiclePageModelArguments { Vehicle = vehicle });
                    return;
                }
            }

            AddVehicleEvent?.Invoke(this, vehicle);
        }
    }
}
