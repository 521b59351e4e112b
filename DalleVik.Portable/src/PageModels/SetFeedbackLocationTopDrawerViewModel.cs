/*
 * Declares the top drawer view model used while a feedback location is being set. It adds no
 * members of its own, so all of its behaviour comes from the TopDrawerViewModel base, to which the
 * constructor forwards every injected service.
 */
using Acr.UserDialogs;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.Share;

namespace DalleVik.Portable.PageModels
{
    public class SetFeedbackLocationTopDrawerViewModel : TopDrawerViewModel
    {
        /// <summary>
        /// Authentication and configuration services arrive here in the opposite order to the base
        /// call and are reordered when forwarded. Each position is typed by a different interface,
        /// so a mismatch fails type checking instead of wiring the wrong service.
        /// </summary>
        public SetFeedbackLocationTopDrawerViewModel(IAuthenticationService authenticationService,
                                   IConfigurationService configurationService,
                                   IUserDialogs dialogService,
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
        }
    }
}
