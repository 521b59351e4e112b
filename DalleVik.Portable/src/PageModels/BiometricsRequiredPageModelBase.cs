/*
 * Gates a page behind a biometric check before it loads. OnNavigatingTo requires
 * INavigationParameters carrying a bool "BypassReauth". Unless that flag is set, it needs both an
 * available biometric sensor and a successful biometric prompt, and otherwise throws. Only after
 * that gate passes does it hand the parameters to the subclass hook and then to the base
 * navigation.
 */
using System;
using System.Threading.Tasks;
using Plugin.Fingerprint.Abstractions;
using DalleVik.Portable.Exceptions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.PageModels
{
    /// <summary>
    /// PageModel base for pages that require Biometric validation to load
    /// </summary>
    public abstract class BiometricsRequiredPageModelBase : PageModelBase
    {
        /// <summary>
        /// Set only from the "BypassReauth" navigation parameter on each navigation.
        /// </summary>
        private bool bypassReauth;

        protected IFingerprint BiometricsService { get; }
        protected IAuthenticationService AuthenticationService { get; }

        protected bool BypassReauth
        {
            get => bypassReauth;
            set
            {
                if (bypassReauth == value)
                    return;

                bypassReauth = value;

                RaisePropertyChanged(nameof(BypassReauth));
            }
        }

        /// <summary>
        /// Both services are required; a null argument throws ArgumentNullException.
        /// </summary>
        public BiometricsRequiredPageModelBase(IFingerprint biometricsService, IAuthenticationService authenticationService)
        {
            BiometricsService = biometricsService ?? throw new ArgumentNullException(nameof(biometricsService));
            AuthenticationService = authenticationService ?? throw new ArgumentNullException(nameof(authenticationService));
        }

        public override async Task OnNavigatingTo(object parameter)
        {
            if (!(parameter is INavigationParameters parameters))
                throw new MissingNavParamException(GetType().Name + ": Expected INavigationParameters navigation parameters");
            
            SetBiometricsNavigationParameters(parameters);
            if (!BypassReauth)
            {
                // The same flag first holds sensor availability and then the prompt result, so it
                // ends true only if both succeed.
                var authenticationAvailable = await BiometricsService.IsAvailableAsync(false);
                if (authenticationAvailable)
                {
                    authenticationAvailable = await AuthenticationService.DisplayBiometricUi();
                }

                // Throwing here stops navigation before SetNavigationParametersAsync and
                // base.OnNavigatingTo run, so a subclass never receives its parameters without
                // passing authentication.
                if (!authenticationAvailable)
                    throw new ReauthenticationRequiredNavException();
            }
            await SetNavigationParametersAsync(parameters);
            await base.OnNavigatingTo(parameter);
        }

        /// <summary>
        /// Subclass hook that runs only after the biometric gate; by default it does nothing.
        /// </summary>
        protected virtual Task SetNavigationParametersAsync(INavigationParameters parameters)
        {
            return Task.CompletedTask;
        }
        
        private void SetBiometricsNavigationParameters(INavigationParameters parameters)
        {
            // The key must be present with a bool value; otherwise MissingNavParamException is
            // thrown before any biometric check.
            if (!parameters.TryGetValue("BypassReauth", out bool bypassReauth))
                throw new MissingNavParamException("OwnerControlsPageModel: Expected BypassReauth navigation parameter");

            BypassReauth = bypassReauth;
        }
    }
}
