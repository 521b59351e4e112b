using System.Collections.Generic;
using DalleVik.Portable.BluetoothFurious;
using DalleVik.Portable.BluetoothLink;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Services;
using DalleVik.Portable.Storage;
using Splat;
using Xamarin.Forms;
using DalleVik.Portable.Entities;
using DalleVik.Portable.Models;
using Xamarin;
using TinyIoC;

namespace DalleVik.Portable
{
    public partial class App : Application
    {
        /// <summary>
        /// 30 is only the initial capacity; PostAnalyticsEvent enforces the limit. The field is
        /// static, so the history is shared by every App instance.
        /// </summary>
        private static Queue<string> recentAnalyticEvents = new Queue<string>(30);

        public App()
        {
            // This replaces the whole resource dictionary. It runs before any page is resolved, so
            // the styles are registered first.
            this.SetStyles();

            // Only messages sent with the same empty-string key reach this handler.
            MessagingCenter.Subscribe<AnalyticsTrackedMessage>(this, string.Empty, this.PostAnalyticsEvent);

            TinyIoCContainer.Current.Register<Prism.Events.IEventAggregator, Prism.Events.EventAggregator>();
            TinyIoCContainer.Current.Register<IEventHub, EventHub>();
            TinyIoCContainer.Current.Register<IThreadInvocationHelper, ThreadInvocationHelper>();
            TinyIoCContainer.Current.Register<IXamarinEssentialsService, XamarinEssentialsService>();
            TinyIoCContainer.Current.Register<IConnectivity, EssentialsConnectivityWrapper>();
            TinyIoCContainer.Current.Register<ITimeService, TimeService>();
            TinyIoCContainer.Current.Register(typeof(IInMemoryDataCache<>), typeof(InMemoryDataCache<>)).AsSingleton();
            TinyIoCContainer.Current.Register<ISingletonRepository<User>, UserRepository>();
            TinyIoCContainer.Current.Register<ISingletonRepository<Configuration>, ConfigurationRepository>();
            TinyIoCContainer.Current.Register<ISingletonRepository<ConfigurableFeatureFlags>, ConfigurableFeatureFlagsRepository>();
            TinyIoCContainer.Current.Register<IConfigurationService, ConfigurationService>();
            TinyIoCContainer.Current.Register<IFeatureService, FeatureService>();
            TinyIoCContainer.Current.Register<IAuthStateService, PublicAuthStateService>();
            TinyIoCContainer.Current.Register<IServerLogServiceClient, ServerLogServiceClient>();
            TinyIoCContainer.Current.Register<IRiderProfileServiceClient, RiderProfileServiceClient>();
            TinyIoCContainer.Current.Register<IRideTypeService, RideTypeService>();
            TinyIoCContainer.Current.Register<AuthenticationStateMachine>().AsSingleton();
            TinyIoCContainer.Current.Register<ILinkDataHandler, LinkDataHandler>();
            TinyIoCContainer.Current.Register<IVehicleServiceClient, VehicleServiceClient>();
            TinyIoCContainer.Current.Register<IMaintenanceRecordServiceClient, MaintenanceRecordServiceClient>();
            TinyIoCContainer.Current.Register<IWaypointServiceClient, WaypointServiceClient>();
            TinyIoCContainer.Current.Register<IRideServiceClient, RideServiceClient>();
            TinyIoCContainer.Current.Register<IRideRecordingRepository, RideRecordingRepository>();
            TinyIoCContainer.Current.Register<IPlaceServiceClient, PlaceServiceClient>();
            TinyIoCContainer.Current.Register<Services.Map.ITrailVisibilityService, Services.Map.TrailVisibilityService>();
            TinyIoCContainer.Current.Register<IGeocodeService>((c, _) => new MapboxGeocodeService(new System.Net.Http.HttpClient(), new MapboxConfiguration(c.Resolve<IRideTypeService>().CurrentRideType, AppConfig.Environment)));
            TinyIoCContainer.Current.Register<IBuddyTrackRiderServiceClient, BuddyTrackRiderServiceClient>().AsSingleton();
            TinyIoCContainer.Current.Register<IBuddyTrackGroupServiceClient, BuddyTrackGroupServiceClient>().AsSingleton();
            TinyIoCContainer.Current.Register<ISynchronizer, Synchronizer>();
            TinyIoCContainer.Current.Register<TroubleCodeService, TroubleCodeService>().AsSingleton();
            TinyIoCContainer.Current.Register<LinkReflashManager, LinkReflashManager>().AsSingleton();
            StartRemoteOperations();

            // Anything logged while the main page is resolved uses the level in effect before the
            // next lines apply Configuration.LogLevel.
            Page mainPage = PageModelBase.ResolveToPage<MainDrawerPageModel>();
            ILogger logger = ((IDependencyResolver)Locator.CurrentMutable).GetService(typeof(ILogger)) as ILogger;
            // Splat's ILogger.Level has no setter any more: the level goes to loggers whose own Level has one.
            logger?.GetType().GetProperty(nameof(ILogger.Level))?.SetMethod?.Invoke(logger, new object[] { Configuration.LogLevel });

            TinyIoCContainer.Current.Register<FuriousDataHandler>().AsSingleton();
            // Only GEM starts the link connection at launch, which matches the tab layout: it
            // reads the link state only for GEM. The connection starts after the main page is
            // resolved.
            if (AppConfig.AppSku == AppSku.GEM)
            {
                ILinkDataHandler linkDataHandler = TinyIoCContainer.Current.Resolve<ILinkDataHandler>();
                linkDataHandler.Connect();
            }

            this.MainPage = mainPage;
        }

        partial void StartRemoteOperations();

        /// <summary>
        /// The container every registration of the app goes into.
        /// </summary>
        public static TinyIoCContainer IoCContainer => TinyIoCContainer.Current;

        /// <summary>
        /// The analytics client the platform registered.
        /// </summary>
        public static LocalyticsXamarin.Forms.ILocalyticsXamarinForms Localytics => IoCContainer.Resolve<LocalyticsXamarin.Forms.ILocalyticsXamarinForms>();

        /// <summary>
        /// The ride type a profile without one starts with: the app's own SKU.
        /// </summary>
        public static AppSku GetDefaultRideType(ITimeService timeService) => AppConfig.AppSku;

        public static Queue<string> RecentAnalyticEvents
        {
            get
            {
                return recentAnalyticEvents;
            }
        }

        private void PostAnalyticsEvent(AnalyticsTrackedMessage sender)
        {
            // For example, action "Save" from sender "Settings" gives the title "Save => Settings"
            // and the queue entry "Settings-Save-" followed by the environment.
            var title = sender.AnalyticsAction + " => " + sender.MessageSenderName;

            var data = new Dictionary<string, string>();
            data.Add("Class", sender.MessageSenderName);
            data.Add("Action", sender.AnalyticsAction);
            data.Add("Environment", AppConfig.Environment.ToString());

            Insights.Track(title, data);

            var eventString = string.Format("{0}-{1}-{2}", sender.MessageSenderName, sender.AnalyticsAction, AppConfig.Environment);
            recentAnalyticEvents.Enqueue(eventString);
            // Enqueue first, then trim. The queue briefly holds 31 and settles at the 30 most
            // recent events.
            if (recentAnalyticEvents.Count > 30)
            {
                recentAnalyticEvents.Dequeue();
            }
        }

        private void SetStyles()
        {
            Application.Current.Resources = new ResourceDictionary();

            /* Button colortheme */
            var buttonStyle = new Style(typeof(Button))
            {
                Setters =
                {
                    new Setter {Property = VisualElement.BackgroundColorProperty, Value = ColorPalette.PrimaryAppColor},
                    new Setter {Property = Button.FontAttributesProperty, Value = FontAttributes.Bold},
                    new Setter {Property = Button.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Medium, typeof(Button))},
                    new Setter {Property = Button.TextColorProperty, Value = Color.White}
                }
            };

            var segmentControlTintColor = new Style(typeof(DalleVik.Portable.Controls.SegmentControl))
            {
                Setters =
                {
                    new Setter {Property = DalleVik.Portable.Controls.SegmentControl.TintColorProperty, Value = ColorPalette.PrimaryAppColor},
                }
            };

            var navigationPageStyle = new Style(typeof(NavigationPage))
            {
                Setters =
                {
                    new Setter {Property = NavigationPage.BarTextColorProperty, Value = ColorPalette.White},
                    new Setter {Property = VisualElement.BackgroundColorProperty, Value = ColorPalette.NavBarBackground},
                }
            };

            Application.Current.Resources.Add(buttonStyle);
            Application.Current.Resources.Add(segmentControlTintColor);
            Application.Current.Resources.Add(navigationPageStyle);
        }
    }
}
