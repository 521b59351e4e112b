/*
 * Supplies a concrete auth state service whose behaviour comes wholly from CachedAuthStateService,
 * built from the OIDC client, auth repository, event hub, connectivity, configuration,
 * thread-invocation and Xamarin Essentials services.
 */
using Prism.Events;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Exceptions;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Services;
using DalleVik.Portable.Storage;
using Splat;

namespace DalleVik.Portable.Services
{
    /// <summary>
    /// Adds nothing to CachedAuthStateService; the constructor forwards the same seven
    /// dependencies, in the same order, to the base.
    /// </summary>
    public class PublicAuthStateService : CachedAuthStateService
    {
        /// <summary>
        /// The body is empty, so all setup from these arguments is left to the base constructor; a
        /// new dependency must be added to both parameter lists in matching order.
        /// </summary>
        public PublicAuthStateService(IOidcClient authClient,
                                      IAuthRepository authRepository,
                                      IEventHub eventHub,
                                      INetworkConnectivityService networkConnectivityService,
                                      IConfigurationService configurationService,
                                      IThreadInvocationHelper threadHelper,
                                      IXamarinEssentialsService xamarinEssentialsService)
            : base(authClient, authRepository, eventHub, networkConnectivityService, configurationService, threadHelper, xamarinEssentialsService)
        {
        }
    }
}
