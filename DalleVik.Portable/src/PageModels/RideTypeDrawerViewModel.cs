/*
 * Backs a top drawer that shows and changes the ride type, keeping no ride type of its own.
 * CurrentRideType reads straight through to the injected ride type service.
 * UpdateCurrentRideTypeCommand hands the chosen AppSku back to that same service. Every other
 * dependency is passed unchanged to the TopDrawerViewModel base.
 */
using System;
using Acr.UserDialogs;
using Splat;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.Share;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Common.Events;

namespace DalleVik.Portable.PageModels
{
    public class RideTypeDrawerViewModel : TopDrawerViewModel, IEnableLogger
    {
        /// <summary>
        /// The only place the ride type lives here; both the property and the command go through
        /// it.
        /// </summary>
        private readonly IRideTypeService rideTypeService;

        public RideTypeDrawerViewModel(IConfigurationService configurationService,
                                   IAuthenticationService authenticationService,
                                   IUserDialogs dialogService,
                                   IRideTypeService rideTypeService,
                                   IExternalShareService shareService,
                                   IEventHub eventHub,
                                   ITopDrawerNavigationService topDrawerNavigationService,
                                   IFeatureService featureService,
                                   INavigationService navigationService,
                                   IThreadInvocationHelper threadHelper) : base(authenticationService,
                                                                                dialogService,
                                                                                configurationService,
                                                                                shareService,
                                                                                eventHub,
                                                                                topDrawerNavigationService,
                                                                                featureService,
                                                                                navigationService,
                                                                                threadHelper)
        {
            this.rideTypeService = rideTypeService;
        }

        /// <summary>
        /// The value is not cached and this class raises no change notice for it, so a binding sees
        /// a new ride type only when it reads the property again.
        /// </summary>
        public AppSku CurrentRideType { get => rideTypeService.CurrentRideType; }

        private CommandEx updateCurrentRideTypeCommand;
        public CommandEx UpdateCurrentRideTypeCommand
        {
            // The command is created lazily on first read and stored, so every later read and
            // every binding gets the same CommandEx instance. Its handler awaits the service
            // update.
            get =>
                updateCurrentRideTypeCommand ??
                (updateCurrentRideTypeCommand = new CommandEx(async (obj) =>
                {
                    // The command parameter must be a AppSku, or this cast fails.
                    await rideTypeService.UpdateCurrentRideType((AppSku)obj);
                }));
        }

    }
}
