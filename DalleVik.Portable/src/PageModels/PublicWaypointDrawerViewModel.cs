/*
 * Backs a top drawer for a public waypoint. Navigation stores a Waypoint argument if one is given
 * and then marks the drawer as not syncable to a vehicle.
 */
using System.Threading.Tasks;
using Acr.UserDialogs;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.Share;

namespace DalleVik.Portable.PageModels
{
	public class PublicWaypointDrawerViewModel : TopDrawerViewModel
    {
        private Waypoint waypoint;

        public PublicWaypointDrawerViewModel(
            DalleVik.Portable.Services.IAuthenticationService authenticationService,
            Acr.UserDialogs.IUserDialogs dialogService,
			DalleVik.Portable.Services.IConfigurationService configurationService,
            DalleVik.Portable.Services.Share.IExternalShareService shareService,
			DalleVik.Portable.Common.Events.IEventHub eventHub,
			ITopDrawerNavigationService topDrawerNavigationService,
			IFeatureService featureService,
            DalleVik.Portable.Services.INavigationService navigationService,
			DalleVik.Portable.Extensions.IThreadInvocationHelper threadHelper)
            : base(authenticationService, dialogService, configurationService, shareService, eventHub, topDrawerNavigationService, featureService, navigationService, threadHelper)
        {
        }

        public Waypoint Waypoint
        {
            get
            {
                return this.waypoint;
            }

            set
            {
                // Guard keeps PropertyChanged from firing when the same waypoint is assigned
                // again.
                if (object.Equals(this.waypoint, value))
                {
                    return;
                }

                this.waypoint = value;
                this.RaisePropertyChanged(() => this.Waypoint);
            }
        }

        public override async Task OnNavigatedTo(object parameter)
        {
            // A null or non-Waypoint parameter keeps the previous Waypoint, but syncing setup
            // still runs.
            if (parameter != null && parameter is Waypoint)
            {
                this.Waypoint = (Waypoint)parameter;
            }

            // Syncing setup runs on every navigation, whatever the parameter.
            await this.SetupSyncing();
        }

        private async Task SetupSyncing()
        {
			await Task.Delay(0);
            // Turned off on every navigation, so this drawer never offers to sync its waypoint to
            // a vehicle.
            this.IsSyncableToVehicle = false;
        }
    }
}
