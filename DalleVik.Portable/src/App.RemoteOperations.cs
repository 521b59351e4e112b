/*
 * Wires the remote operations module into the app container: an HTTP client, a service taken from
 * a hosted provider, four message handlers and a subscriptions service. It then starts the
 * subscriptions on a pool thread. A failure there is only logged and does not stop app startup.
 */
using System.Threading.Tasks;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.ConnectedVehicle;
using DalleVik.Portable.Services.RemoteOperations;
using DalleVik.RemoteOperations;
using DalleVik.RemoteOperations.Hosting;
using DalleVik.RemoteOperations.Http.Clients;
using DalleVik.RemoteOperations.Models;
using DalleVik.RemoteOperations.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Splat;

namespace DalleVik.Portable
{
    public partial class App
    {
        /// <summary>
        /// The remote operations host (DalleVik.RemoteOperations), started when its service is first resolved.
        /// </summary>
        public static IHost CurrentRemoteOperationsHost => RemoteOperationsHost.CurrentHost;

        /// <summary>
        /// Registers the remote operations service and its MQTT message handlers, and starts the subscriptions that follow the garage.
        /// </summary>
        partial void StartRemoteOperations()
        {
            AppIoC.Register<IRemoteOperationsHttpClient, ConnectedVehicleRemoteOperationsServiceClient>();
            // If no host exists yet, the factory builds and initializes a provider synchronously
            // on the resolving thread, blocking until Initialize completes. It then takes the
            // service from the resulting host's services.
            AppIoC.Register<IRemoteOperationsService>((c, p) => (CurrentRemoteOperationsHost ?? new RemoteOperationsProvider(Xamarin.Essentials.FileSystem.AppDataDirectory,
                (ISupportAuthToken)c.Resolve<IAuthenticationService>(), c.Resolve<IRemoteOperationsHttpClient>(),
                new RemoteOperationsAppConfig { EnvironmentName = AppConfig.Environment.ToString() }).Initialize().GetAwaiter().GetResult())
                .Services.GetRequiredService<IRemoteOperationsService>());
            AppIoC.RegisterSingletonMultiple<IRemoteOpsMessageHandler>(typeof(AlertNotificationHandler), typeof(VehicleCommandUpdateHandler),
                typeof(VehicleCommandEligibilityHandler), typeof(VehicleTelemetryHandler));
            AppIoC.RegisterSingleton<IRemoteSubscriptionsService, RemoteSubscriptionsService>();
            // OnlyOnFaulted: a failed Initialize is logged as a warning with its base exception
            // and is never rethrown. On success no continuation runs.
            Task.Run(() => AppIoC.Resolve<IRemoteSubscriptionsService>().Initialize())
                .ContinueWith(t => LogHost.Default.Warn(t.Exception.GetBaseException(), "Remote operations did not start."), TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
