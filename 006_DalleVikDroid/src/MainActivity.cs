using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using DalleVik.Droid.LocalServices;
using DalleVik.Droid.LocalServices.Medallia;
using DalleVik.Droid.LocalServices.Notifications;
using DalleVik.Droid.Services;
using DalleVik.Portable;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.Device;
using DalleVik.Portable.Services.Medallia;
using DalleVik.Portable.Services.Notification;
using DalleVik.Portable.Storage;
using LocalyticsXamarin.Forms;
using TinyIoC;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ResolutionGroupName("RideCommand")]

namespace DalleVik.Droid
{
	[Activity(MainLauncher = true)]
	public partial class MainActivity : FormsAppCompatActivity
	{
		readonly Dictionary<int, Action<int, Result, Intent>> resultCallbacks = new Dictionary<int, Action<int, Result, Intent>>();

		public static MainActivity Activity { get; private set; }

		public void StartActivity(Intent intent, int requestCode, Action<int, Result, Intent> resultCallback)
		{
			resultCallbacks[requestCode] = resultCallback;
			StartActivityForResult(intent, requestCode);
		}

		protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);
			if (resultCallbacks.Remove(requestCode, out var callback))
				callback(requestCode, resultCode, data);
		}

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			Activity = this;
			Xamarin.Essentials.Platform.Init(this, savedInstanceState);
			Forms.Init(this, savedInstanceState);
			RegisterPlatformServices();
			LoadApp();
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
			container.Register<Akavache.IBlobCache>(Akavache.BlobCache.LocalMachine);
			container.Register<Acr.UserDialogs.IUserDialogs>(Acr.UserDialogs.UserDialogs.Instance);
			container.Register<ILoginUIService, LoginUIService>().AsSingleton();
			container.Register<IOidcClient, DroidOidcClient>().AsSingleton();
			container.Register<IAuthRepository, DroidAuthRepository>();
			container.Register<DalleVik.Portable.I18n.ILocalizationService, DroidLocalizationService>();
			container.Register<INetworkConnectivityService, LocalServices.Network.DroidNetworkConnectivityService>();
			container.Register(XLabs.Platform.Device.AndroidDevice.CurrentDevice);
			container.Register(XLabs.Platform.Device.AndroidDevice.CurrentDevice.Display);
			container.Register<XLabs.Platform.Services.INetwork, XLabs.Platform.Services.Network>();
		}

		partial void LoadApp();
	}
}
