// Stands in for Xamarin.Forms' Android platform start-up (Forms.Init, FormsAppCompatActivity): installs the platform services Xamarin.Forms needs, with the main thread being Android.OS.Looper.MainLooper.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        static Context context;

        [Obsolete("Context is obsolete as of version 2.5. Please use a local context instead.")]
        public static Context Context => context;
        public static bool IsInitialized { get; private set; }

        static readonly object initLock = new object();

        /// <summary>Callers on other threads (the tests' parallel classes) wait for the first one to finish: the registrar's tables are not thread-safe.</summary>
        public static void Init(Context activity, Bundle bundle)
        {
            context = activity;
            lock (initLock)
            {
                if (IsInitialized)
                    return;
                Log.Listeners.Add(new DelegateLogListener((c, m) => System.Diagnostics.Trace.WriteLine(m, c)));
                Device.PlatformServices = new AndroidPlatformServices(activity);
                Device.Info = new AndroidDeviceInfo(activity);
                Device.SetIdiom(TargetIdiom.Phone);
                DependencyService.Register<ISystemResourcesProvider, ResourcesProvider>();
                DependencyService.Register<IDeserializer, Deserializer>();
                // Only renderer and cell exports are scanned here. Xamarin.Forms also scans image
                // source handler exports at this point.
                Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute), typeof(ExportCellAttribute) });
                IsInitialized = true;
            }
        }

        sealed class AndroidDeviceInfo : DeviceInfo
        {
            readonly global::Android.Util.DisplayMetrics metrics;
            /// <summary>
            /// Orientation starts in portrait whatever the screen, and changes only through the
            /// activity's OnConfigurationChanged. Xamarin.Forms reads it from the current
            /// configuration.
            /// </summary>
            public AndroidDeviceInfo(Context context) { metrics = context.Resources.DisplayMetrics; CurrentOrientation = DeviceOrientation.Portrait; }
            public override Size PixelScreenSize => new Size(metrics.WidthPixels, metrics.HeightPixels);
            public override Size ScaledScreenSize => new Size(metrics.WidthPixels / metrics.Density, metrics.HeightPixels / metrics.Density);
            public override double ScalingFactor => metrics.Density;
        }

        /// <summary>Keeps Application.Properties in the app's isolated storage between starts.</summary>
        sealed class Deserializer : IDeserializer
        {
            const string PropertyStore = "PropertyStore.forms";
            static readonly System.Runtime.Serialization.DataContractSerializer serializer = new System.Runtime.Serialization.DataContractSerializer(typeof(Dictionary<string, object>));

            public async Task<IDictionary<string, object>> DeserializePropertiesAsync()
            {
                var store = Device.PlatformServices.GetUserStoreForApplication();
                if (!await store.GetFileExistsAsync(PropertyStore))
                    return null;
                using var stream = await store.OpenFileAsync(PropertyStore, FileMode.Open, FileAccess.Read);
                return (IDictionary<string, object>)serializer.ReadObject(stream);
            }

            public async Task SerializePropertiesAsync(IDictionary<string, object> properties)
            {
                using var stream = await Device.PlatformServices.GetUserStoreForApplication().OpenFileAsync(PropertyStore, FileMode.Create, FileAccess.Write);
                serializer.WriteObject(stream, new Dictionary<string, object>(properties));
            }
        }

        sealed class ResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources()
            {
                var d = new ResourceDictionary();
                // Each text style here is an empty Label style. Xamarin.Forms fills these styles
                // from the platform's text appearances, such as font size and color.
                foreach (var key in new[] { Device.Styles.TitleStyleKey, Device.Styles.SubtitleStyleKey, Device.Styles.BodyStyleKey, Device.Styles.CaptionStyleKey, Device.Styles.ListItemTextStyleKey, Device.Styles.ListItemDetailTextStyleKey })
                    d[key] = new Style(typeof(Label));
                return d;
            }
        }

        sealed class AndroidPlatformServices : IPlatformServices
        {
            static readonly HttpClient http = new HttpClient();
            readonly Context context;
            readonly Handler mainHandler = new Handler(Looper.MainLooper);
            public AndroidPlatformServices(Context context) { this.context = context; }

            public bool IsInvokeRequired => !Looper.MainLooper.IsCurrentThread;
            public string RuntimePlatform => Device.Android;
            /// <summary>
            /// The theme is always Light here, whereas Xamarin.Forms reads the system's night mode
            /// from the configuration.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public void BeginInvokeOnMainThread(Action action) => mainHandler.Post(action);
            public Ticker CreateTicker() => new LooperTicker(mainHandler);
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            public string GetHash(string input) => GetMD5Hash(input);
            public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
            /// <summary>
            /// This always gives Color.Default, where Xamarin.Forms on Android maps the named
            /// platform colors to color resources.
            /// </summary>
            public Color GetNamedColor(string name) => Color.Default;
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
                Platform.Android.Platform.GetRenderer(view)?.GetDesiredSize((int)widthConstraint, (int)heightConstraint) ?? new SizeRequest(Size.Zero);

            /// <summary>Fixed sizes per named size, in device-independent units.</summary>
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
            {
                NamedSize.Micro => 10,
                NamedSize.Small => 14,
                NamedSize.Medium => 17,
                NamedSize.Large => 22,
                NamedSize.Body => 16,
                NamedSize.Caption => 12,
                NamedSize.Header => 96,
                NamedSize.Title => 24,
                NamedSize.Subtitle => 16,
                _ => 14,
            };

            public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
            {
                var response = await http.GetAsync(uri, cancellationToken).ConfigureAwait(false);
                return response.IsSuccessStatusCode ? await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false) : null;
            }

            public IIsolatedStorageFile GetUserStoreForApplication() => new IsolatedStorage(context.FilesDir.AbsolutePath);
            public void OpenUriAction(Uri uri) => context.StartActivity(new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(uri.ToString())).AddFlags(ActivityFlags.NewTask));
            public void QuitApplication() => Looper.MainLooper.Quit();

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => mainHandler.Post(() => { if (!callback()) timer.Dispose(); }), null, interval, interval);
            }
        }

        sealed class LooperTicker : Ticker
        {
            readonly Handler handler;
            Timer timer;
            public LooperTicker(Handler handler) { this.handler = handler; }
            /// <summary>
            /// Ticks come every 16 ms from a thread-pool timer posted to the main looper.
            /// Xamarin.Forms drives its Android ticker from a ValueAnimator's frame updates
            /// instead.
            /// </summary>
            protected override void EnableTimer() => timer = new Timer(_ => handler.Post(() => SendSignals()), null, 16, 16);
            protected override void DisableTimer() { timer?.Dispose(); timer = null; }
        }

        sealed class IsolatedStorage : IIsolatedStorageFile
        {
            readonly string root;
            public IsolatedStorage(string root) { this.root = root; Directory.CreateDirectory(root); }
            string P(string path) => Path.Combine(root, path);
            public Task CreateDirectoryAsync(string path) { Directory.CreateDirectory(P(path)); return Task.CompletedTask; }
            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(P(path)));
            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(P(path)));
            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(P(path))));
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(File.Open(P(path), mode, access));
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(File.Open(P(path), mode, access, share));
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>Loads the Xamarin.Forms application and passes the activity's lifecycle on to it.</summary>
    public class FormsAppCompatActivity : AndroidX.AppCompat.App.AppCompatActivity
    {
        Xamarin.Forms.Application application;
        PlatformNavigation navigation;

        public FormsAppCompatActivity() { }

        protected void LoadApplication(Xamarin.Forms.Application application)
        {
            this.application = application ?? throw new ArgumentNullException(nameof(application));
            Xamarin.Forms.Application.Current = application;
            application.NavigationProxy.Inner = navigation = new PlatformNavigation(application);
            Screen.Start(application, navigation, this);
            // The page shown appears once the activity's view is up.
            new Handler(Looper.MainLooper).Post(() => Screen.Appear(application.MainPage));
        }

        /// <summary>The back button goes to Xamarin.Forms first (an open drawer closes, then the pages' OnBackButtonPressed and pops); else the activity's own.</summary>
        public override void OnBackPressed()
        {
            if (navigation?.SendBackButtonPressed() != true)
                base.OnBackPressed();
        }

        /// <summary>The phone turned: Xamarin.Forms' orientation follows and the pages on screen are laid out at the turned size.</summary>
        public override void OnConfigurationChanged(global::Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            Device.Info.CurrentOrientation = newConfig.Orientation == global::Android.Content.Res.Orientation.Landscape ? DeviceOrientation.Landscape : DeviceOrientation.Portrait;
            foreach (var page in navigation?.ModalStack ?? new Page[0])
                Screen.Layout(page);
        }

        protected override void OnStart() { base.OnStart(); application?.SendStart(); }
        protected override void OnResume() { base.OnResume(); if (wasPaused) application?.SendResume(); wasPaused = false; }
        protected override void OnPause() { base.OnPause(); wasPaused = true; }
        protected override void OnStop() { base.OnStop(); application?.SendSleep(); }
        bool wasPaused;
    }
}
