/*
 * Holds the icon and message shown by an activation error popup, and lets the navigating caller
 * replace either one through navigation parameters before the base popup logic runs. The message
 * starts as a generic vehicle-claim error string and the icon starts unset. A caller that passes
 * nothing, or passes an empty string, leaves those defaults in place.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.PageModels
{
    public class ActivationGenericTerminatedPopupPageModel : ActivationPopupPageModelBase
    {
        #region Fields

        private string errorIconSource;
        /// <summary>
        /// Default text, kept unless the navigation parameters carry a non-empty ErrorMessageText
        /// value.
        /// </summary>
        private string errorMessageText = StringResources.VehicleClaimGenericErrorMessage;

        #endregion

        #region Properties

      public string ErrorIconSource
      {
         get => errorIconSource;
         set
         {
            // The ordinal comparison skips the change notification when the same text is assigned
            // again, so bound views are not refreshed for no change.
            if (string.Equals(errorIconSource, value, StringComparison.Ordinal))
               return;

            errorIconSource = value;

            RaisePropertyChanged("ErrorIconSource");
         }
      }

      public string ErrorMessageText
      {
         get => errorMessageText;
         set
         {
            if (string.Equals(errorMessageText, value, StringComparison.Ordinal))
               return;

            errorMessageText = value;

            RaisePropertyChanged("ErrorMessageText");
         }
      }

        #endregion

        #region Constructors

        public ActivationGenericTerminatedPopupPageModel(
            IUserDialogs userDialogs,
            IRolesService rolesService,
            INavigationService navigationService,
            IFeatureService featureService)
           : base(userDialogs, rolesService, navigationService, featureService)
        {
        }

        #endregion

        #region Methods

        public override Task OnNavigatingTo(object parameter)
        {
            // Any other parameter type, including null, skips both overrides and goes straight to
            // the base handler.
            if (parameter is INavigationParameters parameters)
            {
                if (parameters.TryGetValue("ErrorIconSource", out string eIconSource))
                {
                    // An empty or null icon value is ignored rather than clearing an icon already
                    // set.
                    if (!string.IsNullOrEmpty(eIconSource))
                    {
                        ErrorIconSource = eIconSource;
                    }
                }

                if (parameters.TryGetValue("ErrorMessageText", out string errMessageText))
                {
                    if (!string.IsNullOrEmpty(errMessageText))
                    {
                        ErrorMessageText = errMessageText;
                    }
                }
            }

            // The base handler runs last, after the overrides, whichever values were found.
            return base.OnNavigatingTo(parameter);
        }

        #endregion

    }
}
