using System.Collections.Generic;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.PageModels
{
    /// <summary>
    /// The EV battery warning: an image, the status and body texts, the vehicle's name and the buttons passed in
    /// (each a NavigationParameters with Text, Command, TextColor and FontSize).
    /// </summary>
    public class EVBatteryPopupPageModel : RGPopupPageModelBase
    {
        public string ImageUrl { get; set; }
        public string StatusText { get; set; }
        public string SubText { get; set; }
        public string VehicleName { get; set; }
        public List<NavigationParameters> ActionButtons { get; set; } = new List<NavigationParameters>();

        public EVBatteryPopupPageModel(INavigationService navigationService) : base(navigationService)
        {
        }

        public override Task OnNavigatingTo(object parameter)
        {
            if (parameter is INavigationParameters navParams)
            {
                ImageUrl = navParams.GetValue<string>(NavParamKeys.ImageUrl);
                StatusText = navParams.GetValue<string>(NavParamKeys.StatusText);
                SubText = navParams.GetValue<string>(NavParamKeys.SubText);
                VehicleName = navParams.GetValue<string>(NavParamKeys.VehicleName);
                ActionButtons = navParams.GetValue<List<NavigationParameters>>(NavParamKeys.ActionButtons) ?? new List<NavigationParameters>();
            }

            return base.OnNavigatingTo(parameter);
        }
    }
}
