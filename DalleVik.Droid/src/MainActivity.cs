/*
 * Launcher activity for Android. On creation it records itself as the static Activity, initializes
 * Essentials and Forms, registers the platform services in the TinyIoC container, loads the shared
 * app, and hands any remote notification in the launch intent to the notification executor. It
 * routes activity results to callbacks registered per request code through StartActivity. It
 * reports foreground and background changes to the background service on resume and pause. Intents
 * delivered to the single-top instance go to the same notification executor.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using DalleVik.Droid.Bluetooth.Dortabex;
using DalleVik.Droid.Ivi;
using DalleVik.Droid.LocalServices;
using DalleVik.Droid.LocalServices.Medallia;
using DalleVik.Droid.LocalServices.Notifications;
using DalleVik.Droid.LocalServices.Permissions;
using DalleVik.Droid.LocalServices.Share;
using DalleVik.Droid.Services;
using DalleVik.Portable;
using DalleVik.Portable.Bluetooth;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Graphics;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.Device;
using DalleVik.Portable.Services.Medallia;
using DalleVik.Portable.Services.Notification;
using DalleVik.Portable.Storage;
using DalleVik.Portable.Services.Permissions;
using DalleVik.Portable.Services.Share;
using LocalyticsXamarin.Forms;
using TinyIoC;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ResolutionGroupName("RideCommand")]

namespace DalleVik.Droid
{
	[Activity(MainLauncher = true, LaunchMode = LaunchMode.SingleTop)]
	public partial class MainActivity : FormsAppCompatActivity
	{
		/// <summary>
		/// Pending result callbacks, one per request code. A later StartActivity with the same code
		/// overwrites the earlier callback, and each entry is removed when its result arrives.
		/// </summary>
		readonly Dictionary<int, Action<int, Result, Intent>> resultCallbacks = new Dictionary<int, Action<int, Result, Intent>>();
		readonly DroidRemoteNotificationExecutor notificationExecutor = new DroidRemoteNotificationExecutor();

		/// <summary>
		/// Set in OnCreate. Services such as the screen locker and the speech service use it to
		/// reach the window or start activities, so it is null until an activity has been created.
		/// </summary>
		public static MainActivity Activity { get; private set; }

		public void StartActivity(Intent intent, int requestCode, Action<int, Result, Intent> resultCallback)
		{
			// The callback is stored before the activity starts, so it is already present when
			// OnActivityResult runs.
			resultCallbacks[requestCode] = resultCallback;
			StartActivityForResult(intent, requestCode);
		}

		protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);
			// Remove with out both fetches and drops the entry, so each callback runs at most
			// once. A result whose code has no registered callback is only passed to the base
			// class.
			if (resultCallbacks.Remove(requestCode, out var callback))
				callback(requestCode, resultCode, data);
		}

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			// Assigned before the services and the app load, because code they run reads
			// MainActivity.Activity.
			Activity = this;
			Xamarin.Essentials.Platform.Init(this, savedInstanceState);
			Forms.Init(this, savedInstanceState);
			// Registration comes before LoadApp so the shared App can resolve these platform
			// services while it starts.
			RegisterPlatformServices();
			LoadApp();
			// true marks the launch intent. OnNewIntent passes false for intents that reach this
			// existing single-top instance.
			notificationExecutor.HandleRemoteNotification(Intent, true);
		}

		protected override void OnNewIntent(Intent intent)
		{
			base.OnNewIntent(intent);
			notificationExecutor.HandleRemoteNotification(intent, false);
		}

		/// <summary>
		/// Tells the background service that the app is in the foreground. The cast only holds
		/// because IBackgroundService is registered as DroidBackgroundService below.
		/// </summary>
		protected override void OnResume()
		{
			base.OnResume();
			((DroidBackgroundService)TinyIoCContainer.Current.Resolve<IBackgroundService>()).SetForeground(true);
		}

		/// <summary>
		/// The background state is reported before the base pause runs, the reverse of the order in
		/// OnResume.
		/// </summary>
		protected override void OnPause()
		{
			((DroidBackgroundService)TinyIoCContainer.Current.Resolve<IBackgroundService>()).SetForeground(false);
			base.OnPause();
		}

		void RegisterPlatformServices()
		{
			var container = TinyIoCContainer.Current;
			container.Register<INotificationPlatformService, DroidNotificationPlatformService>();
			container.Register<IConcurrencyCollectionFactory, ConcurrencyCollectionFactory>();
			container.Register<IKeyboardService, KeyboardService>();
			container.Register<IDeviceInfoService, DeviceInfoService>();
			container.Register<IAppSettingsService, DroidAppSettingsService>();
			container.Register<IMedalliaService, DroidMedalliaService>();
			container.Register<ILocalyticsXamarinForms, LocalyticsXamarinForms>();
			container.Register<IAppRatingService, AppRatingService>();
			container.Register<IMapProviderVersionService, MapProviderVersionService>();
			container.Register<IMessagingService, MessagingService>();
			container.Register<DalleVik.Portable.BluetoothLink.BluetoothService>(new BluetoothLink.AndroidBluetoothService(this));
			// Existing instances are registered here, so every resolve returns that same object.
			container.Register<Akavache.IBlobCache>(Akavache.BlobCache.LocalMachine);
			container.Register<Acr.UserDialogs.IUserDialogs>(Acr.UserDialogs.UserDialogs.Instance);
			container.Register<ILoginUIService, LoginUIService>().AsSingleton();
			container.Register<IOidcClient, DroidOidcClient>().AsSingleton();
			container.Register<IAuthRepository, DroidAuthRepository>();
			container.Register<DalleVik.Portable.I18n.ILocalizationService, DroidLocalizationService>();
			container.Register<DalleVik.Portable.I18n.IDeviceSystemLanguage, LocalServices.DeviceLanguage>();
			container.Register<INetworkConnectivityService, LocalServices.Network.DroidNetworkConnectivityService>();
			container.Register<IDiagnosticService, Services.DiagnosticService>();
			container.Register(XLabs.Platform.Device.AndroidDevice.CurrentDevice);
			container.Register(XLabs.Platform.Device.AndroidDevice.CurrentDevice.Display);
			container.Register<XLabs.Platform.Services.INetwork, XLabs.Platform.Services.Network>();
			var logger = new DefaultDroidLogger();
			// The logger goes into Splat's locator, not TinyIoC; the factory returns the one
			// instance created just above.
			Splat.Locator.CurrentMutable.Register(() => logger, typeof(Splat.ILogger));
			container.Register<DeviceInformationServiceBase, DroidDeviceInformationService>().AsSingleton();
			// The factory resolves DeviceInformationServiceBase and casts it, so both types share
			// that one singleton. The cast relies on the registration on the line above.
			container.Register<IDeviceOSVersionService>((c, _) => (DroidDeviceInformationService)c.Resolve<DeviceInformationServiceBase>());
			container.Register<IPermissionService, DroidPermissionService>().AsSingleton();
			container.Register<INativeShareService, ShareService>();
			container.Register<IMapboxIntegrityService, DroidMapboxIntegrityService>();
			// The factory builds a new graphics service on each resolve, passing this activity and
			// resolving the other dependencies from the container at that moment.
			container.Register<GraphicsService>((c, _) => new DroidGraphicsService(c.Resolve<IXamarinEssentialsService>(), this, c.Resolve<IThreadInvocationHelper>()));
			container.Register<ITextProtocolConnectionManager, DroidTextProtocolConnectionManager>().AsSingleton();
			// Same pattern as the device information service: IConnectionManager resolves to the
			// singleton text protocol connection manager.
			container.Register<IConnectionManager>((c, _) => (DroidTextProtocolConnectionManager)c.Resolve<ITextProtocolConnectionManager>());
			// Factory plus AsSingleton: one Bluetooth service, bound to this activity, is created
			// on first resolve and then reused.
			container.Register<IBluetoothService>((c, _) => new Bluetooth.AndroidBluetoothService(this)).AsSingleton();
			container.Register<IBluetoothNativeConduit, DroidBluetoothConduit>().AsSingleton();
			container.Register<IBackgroundService, DroidBackgroundService>().AsSingleton();
			container.Register<ILocationService, DroidLocationService>().AsSingleton();
			container.Register<IConnectivity, EssentialsConnectivityWrapper>().AsSingleton();
			container.Register<ISubRideRecordingService, LocalServices.SubRideRecordingService>().AsSingleton();
			container.Register<IRideRecordingService, DroidRideRecordingService>().AsSingleton();
			// RideRecordingServiceBase resolves to the same singleton as IRideRecordingService
			// through the cast.
			container.Register<RideRecordingServiceBase>((c, _) => (DroidRideRecordingService)c.Resolve<IRideRecordingService>());
			container.Register<DalleVik.Portable.Services.GroupRide.IGroupRideService, LocalServices.GroupRide.DroidGroupRideService>().AsSingleton();
			container.Register<ILocalNotificationService, LocalServices.GroupRide.DroidLocalNotificationService>();
			container.Register<ILifecycleService, LifecycleService>();
			container.Register<DalleVik.Portable.Services.Camera.ICameraRollService, LocalServices.Camera.DroidCameraRollService>().AsSingleton();
			container.Register<IPopupLauncher, PopupLauncher>().AsSingleton();
			// Its INetwork dependency resolves to the XLabs Network registered earlier in this
			// method.
			container.Register<POISearchServiceBase, DroidPOISearchService>().AsSingleton();
			container.Register<OfflineMapManager, DroidOfflineMapManager>().AsSingleton();
			container.Register<Naxam.Controls.Forms.IOfflineStorageService, Naxam.Controls.Mapbox.Platform.Droid.OfflineStorageService>().AsSingleton();
			container.Register<IOfflineMapService, DroidOfflineMapService>().AsSingleton();
			container.Register<IMapSnapshotService, DroidMapSnapshotService>().AsSingleton();
			// A singleton, so the IsScreenLockedOn and OnAwakeResumeScreenLockOn values are shared
			// by every caller.
			container.Register<IScreenLocker, LocalServices.DroidScreenLocker>().AsSingleton();
			container.Register<ISpeechToTextService, LocalServices.DroidSpeechToTextService>();
		}

		/// <summary>
		/// Given its body in the app part. If no part supplies a body, the call in OnCreate is
		/// dropped and no App is loaded.
		/// </summary>
		partial void LoadApp();
	}
}
