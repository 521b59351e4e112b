using Acr.UserDialogs;
using DalleVik.Portable.Services;
using Splat;
using Xamarin.Forms;

namespace DalleVik.Portable.PageModels
{
    /// <summary>
    /// RideCommand+ Timeout PageModel
    /// </summary>
    public class ActivationTimeoutPopupPageModel : ActivationPopupPageModelBase
    {
        /// <inheritdoc />
        public ActivationTimeoutPopupPageModel(IUserDialogs userDialogs, IRolesService rolesService, INavigationService navigationService, IFeatureService featureService) : base(userDialogs, rolesService, navigationService, featureService)
        {
        }
    }
}
