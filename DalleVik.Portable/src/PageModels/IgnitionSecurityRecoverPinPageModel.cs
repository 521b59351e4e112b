/*
 * Fetches the ignition security passcode for the currently selected garage member and exposes it
 * as Pin for binding. The lookup happens only when the selection is a Vehicle, using its VIN.
 */
using System;
using System.Windows.Input;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.ConnectedVehicle;

namespace DalleVik.Portable.PageModels
{
    public class IgnitionSecurityRecoverPinPageModel : PageModelBase
    {
        readonly IConnectedVehicleIgnitionSecurityService ignitionSecurityService;
        readonly IGarageService garageService;

        /// <summary>
        /// A new command instance is created on each read; it runs RequestPinAsync.
        /// </summary>
        public ICommand RecoverPinCommand => new CommandEx(RequestPinAsync);

        string pin;
        public string Pin
        {
            get => pin;
            set
            {
                // Ordinal comparison, so only an exact character match counts as unchanged and
                // skips notification.
                if (String.Equals(pin, value, StringComparison.Ordinal))
                    return;
                pin = value;
                RaisePropertyChanged(nameof(Pin));
            }
        }

        public IgnitionSecurityRecoverPinPageModel(
            IGarageService garageService,
            IConnectedVehicleIgnitionSecurityService ignitionSecurityService)
        {
            this.ignitionSecurityService = ignitionSecurityService;
            this.garageService = garageService;
        }

        /// <summary>
        /// When the selected garage member is not a Vehicle, Pin is left unchanged, but the
        /// recovery event below is still tagged.
        /// </summary>
        async void RequestPinAsync()
        {
            if (garageService.SelectedGarageMember is Vehicle vehicle)
            {
                var pin = await ignitionSecurityService.GetSecurityPasscodeAsync(vehicle.Vin);
                Pin = pin;
            }

            App.Localytics.TagEvent(AnalyticsEventTags.IgnitionSecurity.IgnitionSecurityPinRecovery);
        }
    }
}
