using System;
using Acr.UserDialogs;
using DalleVik.Portable.Services;
using Splat;
using Xamarin.Forms;

namespace DalleVik.Portable.PageModels
{
    /// <summary>
    /// RideCommand+ Device Operation In Progress PageModel
    /// </summary>
    public class DeviceOperationInProgressPopupPageModel : ActivationPopupPageModelBase
    {
        /// <inheritdoc />
        public DeviceOperationInProgressPopupPageModel(IUserDialogs userDialogs, IRolesService rolesService, INavigationService navigationService, IFeatureService featureService) : base(userDialogs, rolesService, navigationService, featureService)
        {
        }
    }
}
