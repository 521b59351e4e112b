/*
 * Shows a list of vehicle notifications passed in as the navigation parameter and opens a details
 * page for the one the user selects. OnNavigatingTo fills Bulletins before calling the base step.
 * The selection command hands the chosen notification on unchanged as the details page's
 * parameter.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.PageModels
{
    /// <summary>
    /// Bulletins list page model.
    /// </summary>
    public class BulletinsListPageModel : PageModelBase
    {
        private readonly INavigationService navigationService;

        public ICommand BulletinSelectedCommand => new CommandEx<VehicleNotification>(NavigateToDetailsAsync);
        public BulletinsListPageModel(
            INavigationService navigationService)
        {
            this.navigationService = navigationService;
        }

        private List<VehicleNotification> _bulletins;
        public List<VehicleNotification> Bulletins
        {
            get => _bulletins;
            set
            {
                // List equality here is by reference, so assigning the same list instance does not
                // notify, while a different list with equal contents does.
                if (Equals(Bulletins, value)) return;
                _bulletins = value;
                RaisePropertyChanged();
            }
        }

        public override async Task OnNavigatingTo(object parameter)
        {
            if (parameter is List<VehicleNotification> notifications)
            {
                Bulletins = notifications;
            }
            else
            {
                // Any other parameter, including null, gives an empty list, so the view never
                // binds to null.
                Bulletins = new List<VehicleNotification>();
            }

            await base.OnNavigatingTo(parameter);
        }

        private async void NavigateToDetailsAsync(VehicleNotification notification)
        {
            await navigationService.NavigateTo<BulletinsOrDtcDetailsPageModel>(notification);
        }
    }
}
