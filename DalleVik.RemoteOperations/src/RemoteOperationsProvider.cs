using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using DalleVik.RemoteOperations.AWS;
using DalleVik.RemoteOperations.Hosting;
using DalleVik.RemoteOperations.Http.Clients;
using DalleVik.RemoteOperations.Models;
using DalleVik.RemoteOperations.Services;
using DalleVik.RemoteOperations.Services.Platforms;

namespace DalleVik.RemoteOperations;

/// <summary>
/// Remote Operations is the primary provider for executing commands against one or more vehicle.
/// </summary>
public class RemoteOperationsProvider : IRemoteOperationsProvider
{
    /// <summary>
    /// Its token is passed to StartAsync, so cancelling this source aborts a start still in
    /// progress.
    /// </summary>
    private readonly CancellationTokenSource providerCancellationTokenSource = new();
    private bool showDebugInfo = true;

    /// <summary>
    /// Contains the working content root.
    /// </summary>
    private readonly string contentRoot;

    /// <summary>
    /// Service that supports token retrieval.
    /// </summary>
    private readonly ISupportAuthToken authTokenService;

    /// <summary>
    /// HTTP Client that is capable of executing batch remote operations.
    /// </summary>
    private readonly IRemoteOperationsHttpClient remoteOperationsHttpClient;

    /// <summary>
    /// Gets the user token from a service provided by the host.
    /// </summary>
    /// <value>The current user's security token.</value>
    public string UserAuthorizedAccessToken => this.authTokenService.GetAuthenticationToken();

    /// <summary>
    /// Application configuration.
    /// </summary>
    public ISupportAppConfig ApplicationConfig { get; protected set; }

    public RemoteOperationsProvider(
        string contentRoot,
        ISupportAuthToken authTokenService,
        IRemoteOperationsHttpClient remoteOperationsHttpClient,
        ISupportAppConfig appConfig)
    {
        this.contentRoot = contentRoot;
        this.authTokenService = authTokenService;
        this.remoteOperationsHttpClient = remoteOperationsHttpClient;

        ApplicationConfig = appConfig;
    }

    /// <summary>
    /// Builds and starts the remote operations host.
    /// </summary>
    /// <returns>The started host, or null when starting failed.</returns>
    public virtual async Task<IHost> Initialize()
    {
        // Stays null when building or starting throws, which is why the method can return null.
        IHost? host = null;

        var builder = new HostBuilder()
            .ConfigureServices((context, services) =>
            {
                //handle lifetime event to override the environment.
                services.AddSingleton<IHostLifetime, RemoteOperationsLifetime>();
            });

        // Services and configuration must be registered on the builder before Build is called, so
        // this runs first.
        await this.Initialize(builder);

        try
        {
            // Any exception from building or starting is caught and reported to the console when
            // debug info is enabled, and the caller sees only a null host.
            host = builder.Build();
            await host.StartAsync(this.providerCancellationTokenSource.Token);
            // Published only after a successful start, so CurrentHost is never set to a host that
            // failed to start.
            RemoteOperationsHost.CurrentHost = host;
        }
        catch (Exception exc)
        {
            if (this.showDebugInfo)
            {
                Console.WriteLine(exc);
            }
        }

        return host;
    }

    /// <summary>
    /// Initializes the remote operations service.
    /// </summary>
    /// <returns>The initialize.</returns>
    /// <param name="hostBuilder">Host builder.</param>
    public virtual Task Initialize(IHostBuilder hostBuilder)
    {
        // Sets the content root for the host from the path given to the constructor.
        hostBuilder.UseContentRoot(this.contentRoot);

        // add embedded settings.
        hostBuilder.ConfigureAppConfiguration((context, builder) =>
        {
            // The settings file is read from resources embedded in this assembly under its
            // namespace, not from disk; optional means a missing resource leaves configuration
            // without these values and does not fail the build.
            builder.AddJsonFile(
                new Microsoft.Extensions.FileProviders.EmbeddedFileProvider(
                    typeof(RemoteOperationsProvider).Assembly,
                    typeof(RemoteOperationsProvider).Namespace),
                "appsettings.json",
                optional: true,
                reloadOnChange: false);
        });

        // Add services.
        hostBuilder.ConfigureServices((context, services) =>
        {
            // Bind options from configuration.
            services.Configure<RemoteOperationsOptions>(opts =>
                context.Configuration
                    .GetSection(RemoteOperationsOptions.SectionName)
                    .Bind(opts));

            // Register services.
            services.AddSingleton<IRemoteOperationsService, RemoteOperationsService>();
            // The scoped registration always returns the one instance given to the constructor, so
            // every scope shares it.
            services.AddScoped<ISupportAuthToken>(x => this.authTokenService);
            // Likewise transient in name only: each resolve returns the same client instance.
            services.AddTransient<IRemoteOperationsHttpClient>(x => this.remoteOperationsHttpClient);
            services.AddSingleton(this.ApplicationConfig);

            // Register the concrete first, then expose as the interfaces.
            services.AddSingleton<Aws4RemoteOpsConnection>();
            // Forwarding to the concrete registration makes both interfaces resolve to one shared
            // connection instead of separate singletons.
            services.AddSingleton<IRemoteOpsConnection>(x => x.GetRequiredService<Aws4RemoteOpsConnection>());
            services.AddSingleton<IAws4RemoteOpsConnection>(x => x.GetRequiredService<Aws4RemoteOpsConnection>());

            // The subscription service follows the same pattern, so its two interfaces share a
            // single instance.
            services.AddSingleton<TcuSubscriptionService>();
            services.AddSingleton<IRemoteOpsSubscriptionService>(x => x.GetRequiredService<TcuSubscriptionService>());
            services.AddSingleton<IAws4SupportedSubscriptionService>(
                x => x.GetRequiredService<TcuSubscriptionService>());
        });


        return Task.CompletedTask;
    }
}
