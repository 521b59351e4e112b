/*
 * Closes a notification-permission confirmation popup and reports back to the caller, as a boolean
 * navigation parameter, whether the user chose to request the permission.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using NavConstants = DalleVik.Portable.Models.NavParamKeys;

namespace DalleVik.Portable.PageModels
{
    public class NotificationPermissionConfirmationPopupPageModel : RGPopupPageModelBase
    {
        #region Fields

        private bool isBusy;

        #endregion Fields

        #region Constructors

        public NotificationPermissionConfirmationPopupPageModel(INavigationService navigationService)
           : base(navigationService)
        {
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Every completed call passes back a RequestNotificationPermission value. The isBusy flag
        /// drops repeated calls while a pop is in progress, and the finally block clears it even if
        /// the pop throws.
        /// </summary>
        protected override async Task NavigateBackAsync(object arg)
        {
            if (isBusy)
            {
                return;
            }

            try
            {
                isBusy = true;

                bool requestNotificationPermission = false;

                // Only a boxed bool sets the result; null or any other argument type sends false.
                // For example, an argument of true sends true, and the string "yes" sends false.
                if (arg is { } && arg is bool)
                {
                    bool requestSettingsPermission = (bool)arg;
                    requestNotificationPermission = requestSettingsPermission;
                }

                await NavigationService.PopPopupAsync(new NavigationParameters
                {
                    { NavConstants.RequestNotificationPermission, requestNotificationPermission },
                });
            }
            finally
            {
                isBusy = false;
            }
        }

        #endregion Methods
    }
}
