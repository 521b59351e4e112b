// Stands in for the Android OS running the app: creates the [Application] and the launcher activity, starts the activities and services the app asks for, runs the main loop, and prints the page shown in place of a screen.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Telephony;
using Android.Views.InputMethods;
using Xamarin.Forms;
using AApplication = Android.App.Application;
using FApplication = Xamarin.Forms.Application;

namespace AndroidHost
{
    public static partial class Program
    {
        static readonly Dictionary<Type, Service> services = new Dictionary<Type, Service>();
        static readonly Dictionary<IServiceConnection, (Service Service, Intent Intent)> bindings = new Dictionary<IServiceConnection, (Service, Intent)>();
        static Handler main;
        static Activity foreground;
        static string shown;
        static int startId;

        /// <summary>Runs the app until Ctrl+C, or for --seconds N (or ANDROIDHOST_SECONDS) when given; --user NAME (or ANDROIDHOST_USER) is the user who signs in; a line typed names a command of the page shown to run.</summary>
        public static int Main(string[] args)
        {
            var u = Array.IndexOf(args, "--user");
            if (u >= 0 && u + 1 < args.Length) Environment.SetEnvironmentVariable("ANDROIDHOST_USER", args[u + 1]);
            var l = Array.IndexOf(args, "--link");
            if (l >= 0 && l + 1 < args.Length) Environment.SetEnvironmentVariable("ANDROIDHOST_LINK", args[l + 1]);
            var i = Array.IndexOf(args, "--seconds");
            var seconds = i >= 0 && i + 1 < args.Length ? double.Parse(args[i + 1]) : double.TryParse(Environment.GetEnvironmentVariable("ANDROIDHOST_SECONDS"), out var s) ? s : 0;
            System.Diagnostics.Trace.Listeners.Add(new System.Diagnostics.ConsoleTraceListener(true)); // Android's log: Xamarin.Forms' warnings go to stderr
            Looper.PrepareMainLooper();
            main = new Handler(Looper.MainLooper);
            Console.CancelKeyPress += (_, e) => { e.Cancel = true; Looper.MainLooper.Quit(); };
            using var stop = seconds > 0 ? new Timer(_ => Looper.MainLooper.Quit(), null, TimeSpan.FromSeconds(seconds), Timeout.InfiniteTimeSpan) : null;
            var exit = 0;
            main.Post(() =>
            {
                try { Start(Assembly.Load("DalleVik.Droid")); }
                catch (Exception e) { Console.Error.WriteLine("The app failed to start: " + e); exit = 1; Looper.MainLooper.Quit(); }
            });
            new Thread(() => { for (string line; (line = Console.ReadLine()) != null;) { var name = line.Trim(); main.Post(() => Tap(name)); } }) { IsBackground = true }.Start();
            Looper.Loop();
            if (exit == 0 && foreground != null) { foreground.PerformPause(); foreground.PerformStop(); }
            return exit;
        }

        static void Start(Assembly app)
        {
            main ??= new Handler(Looper.MainLooper);
            Install(main);
            var application = app.GetTypes().FirstOrDefault(t => typeof(AApplication).IsAssignableFrom(t) && t.GetCustomAttribute<ApplicationAttribute>() != null);
            ((AApplication)(application != null ? Create(application) : new AApplication())).OnCreate();
            var launcher = app.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                ?? throw new InvalidOperationException("No activity with MainLauncher = true in " + app.GetName().Name);
            Launch(launcher, new Intent(Intent.ActionMain).AddCategory(Intent.CategoryLauncher));
            Watch();
        }

        /// <summary>Does Android's part for activities and services the app starts, stops and binds, on the given main-loop handler.</summary>
        public static void Install(Handler handler)
        {
            main = handler;
            Context.SystemServiceFactory = name => name switch
            {
                Context.NotificationService => new NotificationManager(),
                Context.PowerService => new PowerManager(),
                Context.TelephonyService => new TelephonyManager(),
                Context.InputMethodService => new InputMethodManager(),
                Context.LocationService => new Android.Locations.LocationManager(),
                Context.WindowService => new Android.Views.WindowManager(),
                _ => null,
            };
            Context.ActivityStarter = (_, intent) =>
            {
                if (intent.Component?.Type is Type t && typeof(Activity).IsAssignableFrom(t)) main.Post(() => Launch(t, intent));
                else Console.WriteLine($"[activity] {intent.Action} {intent.Data}");
            };
            Context.ServiceStarter = (_, intent) =>
            {
                if (intent.Component?.Type is Type t && typeof(Service).IsAssignableFrom(t))
                    main.Post(() => Service(t).OnStartCommand(intent, 0, ++startId));
                return intent.Component;
            };
            Context.ServiceBinder = (intent, connection) =>
            {
                if (intent.Component?.Type is not Type t || !typeof(Service).IsAssignableFrom(t)) return false;
                main.Post(() =>
                {
                    var service = Service(t);
                    bindings[connection] = (service, intent);
                    connection.OnServiceConnected(intent.Component, service.OnBind(intent));
                });
                return true;
            };
            Context.ServiceUnbinder = connection => main.Post(() =>
            {
                if (bindings.Remove(connection, out var binding)) binding.Service.OnUnbind(binding.Intent);
            });
            Context.ServiceStopper = intent =>
            {
                if (intent.Component?.Type is not Type t || !services.Remove(t, out var service)) return false;
                main.Post(service.OnDestroy);
                return true;
            };
        }

        static Service Service(Type type)
        {
            if (!services.TryGetValue(type, out var service)) { services[type] = service = (Service)Create(type); service.OnCreate(); }
            return service;
        }

        static object Create(Type type) => type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
            ? Activator.CreateInstance(type, true)
            : Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer }, null);

        static void Launch(Type type, Intent intent)
        {
            var previous = foreground;
            previous?.PerformPause();
            foreground = (Activity)Create(type);
            foreground.Intent = intent;
            foreground.PerformCreate(null);
            foreground.PerformStart();
            foreground.PerformResume();
            previous?.PerformStop();
        }

        /// <summary>Runs the command a line of input names (e.g. SignUpSignInCommand) on the page shown, as a tap on its button would.</summary>
        static void Tap(string name)
        {
            var page = FApplication.Current?.MainPage;
            page = page?.Navigation.ModalStack.LastOrDefault() ?? page;
            while (page is TabbedPage or NavigationPage or FlyoutPage)
                page = page is FlyoutPage flyout ? flyout.Detail : page is TabbedPage tabs ? tabs.CurrentPage : ((NavigationPage)page).CurrentPage;
            if (page?.BindingContext?.GetType().GetProperty(name)?.GetValue(page.BindingContext) is System.Windows.Input.ICommand command) command.Execute(null);
            else Console.WriteLine($"[input] the page shown has no command {name}");
        }

        /// <summary>A `map …` line (tap, longtap, select) on the map of the page shown; MapInput.cs gives it.</summary>
        static partial void Map(string[] words, Page page);

        /// <summary>What `show` lists of the map on the page shown (its annotations); MapInput.cs gives it.</summary>
        static partial void ShowMap(Page page, List<string> lines);

        /// <summary>Prints the page shown each time it changes.</summary>
        static void Watch()
        {
            var page = FApplication.Current?.MainPage;
            var now = Describe(page);
            var modal = page?.Navigation.ModalStack.LastOrDefault();
            if (modal != null && modal != page) now += " | modal: " + Describe(modal);
            if (now != shown) Console.WriteLine("[screen] " + (shown = now));
            main.PostDelayed(Watch, 250);
        }

        /// <summary>The rows of the lists a page shows, by their Name where they have one.</summary>
        static string Rows(Element element) => element switch
        {
            ListView list => " list: [" + string.Join(", ", (list.ItemsSource ?? Array.Empty<object>()).Cast<object>().Select(i => i?.GetType().GetProperty("Name")?.GetValue(i) ?? i)) + "]",
            ContentPage page => Rows(page.Content),
            ContentView view => Rows(view.Content),
            ScrollView scroll => Rows(scroll.Content),
            Layout<View> layout => string.Concat(layout.Children.Select(Rows)),
            _ => "",
        };

        static string Describe(Page page)
        {
            if (page == null) return "(no page)";
            var text = page.GetType().FullName + (string.IsNullOrEmpty(page.Title) ? "" : $" \"{page.Title}\"");
            switch (page)
            {
                case TabbedPage tabs:
                    return text + " tabs: [" + string.Join(", ", tabs.Children.Select(c => (c == tabs.CurrentPage ? "*" : "") + (string.IsNullOrEmpty(c.Title) ? (c as NavigationPage)?.RootPage.GetType().Name ?? c.GetType().Name : c.Title))) + "] > " + Describe(tabs.CurrentPage);
                case NavigationPage navigation:
                    return text + " > " + Describe(navigation.CurrentPage);
                case FlyoutPage flyout:
                    return text + " drawer: " + Describe(flyout.Flyout) + Rows(flyout.Flyout) + " detail: " + Describe(flyout.Detail);
                default:
                    return text;
            }
        }
    }
}
