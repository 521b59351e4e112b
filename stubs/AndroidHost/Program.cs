// Stands in for the Android OS running the app: creates the [Application] and the launcher activity, starts the activities and services the app asks for, runs the main loop, prints the page shown in place of a screen, and takes the user's input to the phone as lines (README "Start the app").
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Telephony;
using Android.Views.InputMethods;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using AApplication = Android.App.Application;
using FApplication = Xamarin.Forms.Application;

namespace AndroidHost
{
    public static partial class Program
    {
        static readonly Dictionary<Type, Service> services = new Dictionary<Type, Service>();
        static readonly Dictionary<IServiceConnection, (Service Service, Intent Intent)> bindings = new Dictionary<IServiceConnection, (Service, Intent)>();
        static Handler main;
        static readonly Queue<TaskCompletionSource<string>> asked = new Queue<TaskCompletionSource<string>>();
        static Assembly app;
        static Activity foreground;
        static string shown;
        static int startId;

        /// <summary>Runs the app until Ctrl+C, or for --seconds N (or ANDROIDHOST_SECONDS) when given; --user NAME (or ANDROIDHOST_USER) is the user who signs in; each line typed is the user's input (Input).</summary>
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
            Acr.UserDialogs.UserDialogs.Answers = () => // a dialog waits for the next line typed
            {
                var answer = new TaskCompletionSource<string>();
                lock (asked) asked.Enqueue(answer);
                return answer.Task;
            };
            var exit = 0;
            main.Post(() =>
            {
                try { Start(Assembly.Load("DalleVik.Droid")); }
                catch (Exception e) { Console.Error.WriteLine("The app failed to start: " + e); exit = 1; Looper.MainLooper.Quit(); }
            });
            new Thread(() => { for (string line; (line = Console.ReadLine()) != null;) { var input = line.Trim(); main.Post(() => Input(input)); } }) { IsBackground = true }.Start();
            try { Looper.Loop(); }
            catch (Exception e) { Console.Error.WriteLine("The app ended on an uncaught exception: " + e); return 1; } // as Android ends it
            if (exit == 0 && foreground != null) { foreground.PerformPause(); foreground.PerformStop(); }
            return exit;
        }

        static void Start(Assembly app)
        {
            Program.app = app;
            // ANDROIDHOST_BACKEND (HOST:PORT) names where the servers' stand-in listens when not where the app's settings say (a test's free port).
            if (Environment.GetEnvironmentVariable("ANDROIDHOST_BACKEND") is string backend)
                foreach (var setting in typeof(DalleVik.Portable.AppConfigSettings).GetProperties().Where(p => p.PropertyType == typeof(string) && p.CanWrite))
                    if (setting.GetValue(DalleVik.Portable.AppConfig.Settings) is string value) setting.SetValue(DalleVik.Portable.AppConfig.Settings, value.Replace("127.0.0.1:5080", backend));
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
            // Xamarin.Forms' page dialogs (DisplayAlert, DisplayActionSheet, DisplayPromptAsync) are shown as the dialogs stand-in's.
            var dialogs = Acr.UserDialogs.UserDialogs.Instance;
            MessagingCenter.Subscribe<Page, Xamarin.Forms.Internals.AlertArguments>(typeof(Program), "Xamarin.SendAlert", async (_, a) =>
                a.SetResult(a.Accept == null ? await dialogs.AlertAsync(a.Message, a.Title, a.Cancel).ContinueWith(_ => false) : await dialogs.ConfirmAsync(a.Message, a.Title, a.Accept, a.Cancel)));
            MessagingCenter.Subscribe<Page, Xamarin.Forms.Internals.ActionSheetArguments>(typeof(Program), "Xamarin.SendActionSheet", async (_, a) =>
                a.SetResult(await dialogs.ActionSheetAsync(a.Title, a.Cancel, a.Destruction, a.Buttons.ToArray())));
            MessagingCenter.Subscribe<Page, Xamarin.Forms.Internals.PromptArguments>(typeof(Program), "Xamarin.SendPrompt", async (_, a) =>
                a.SetResult(await dialogs.PromptAsync(a.Message, a.InitialValue) is { Ok: true } r ? r.Text : null));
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

        /// <summary>Starts the activity, or hands the intent to the one shown as OnNewIntent when it is of that type and single-top (by its launch mode or the intent's flag).</summary>
        static void Launch(Type type, Intent intent)
        {
            if (foreground?.GetType() == type && (type.GetCustomAttribute<ActivityAttribute>()?.LaunchMode > LaunchMode.Multiple || intent.Flags.HasFlag(ActivityFlags.SingleTop)))
            {
                foreground.PerformPause();
                foreground.PerformNewIntent(intent);
                foreground.PerformResume();
                return;
            }
            var previous = foreground;
            previous?.PerformPause();
            foreground = (Activity)Create(type);
            foreground.Intent = intent;
            foreground.PerformCreate(null);
            foreground.PerformStart();
            foreground.PerformResume();
            previous?.PerformStop();
        }

        /// <summary>A line of the user's input, as a finger on the phone: a dialog waiting takes it as its answer; else `tab NAME`, `back`, `drawer`, `row N`, `hold N`,
        /// `tap TEXT`, `toggle N`, `type NAME TEXT`, `show`, `location LAT LON [SPEED BEARING]`, `push KEY=VALUE …`, `notification`, `map …`, or the name of a command of the page shown to run.</summary>
        static void Input(string line)
        {
            TaskCompletionSource<string> dialog = null;
            lock (asked) if (asked.Count > 0) dialog = asked.Dequeue();
            if (dialog != null) { dialog.SetResult(line); return; }
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return;
            var pages = Shown();
            var page = pages.LastOrDefault();
            switch (words[0])
            {
                case "tab" when pages.OfType<TabbedPage>().Any():
                    var name = line.Substring(3).Trim();
                    // The innermost tabs shown that have it: the app's main tabs stay on screen under a tabbed page pushed in one of them.
                    var (tabs, tab) = pages.OfType<TabbedPage>().Reverse().Select(t => (t, t.Children.FirstOrDefault(c => string.Equals(c.Title, name, StringComparison.OrdinalIgnoreCase) || Root(c).GetType().Name == name))).FirstOrDefault(p => p.Item2 != null);
                    if (tab != null) tabs.CurrentPage = tab;
                    else Console.WriteLine($"[input] no tab {name}");
                    break;
                case "back":
                    foreground?.OnBackPressed();
                    if (foreground?.IsFinishing == true) { Console.WriteLine("[activity] finished"); Looper.MainLooper.Quit(); }
                    break;
                case "drawer" when pages.OfType<FlyoutPage>().LastOrDefault() is FlyoutPage flyout:
                    flyout.IsPresented = !flyout.IsPresented;
                    break;
                case "row" when words.Length == 2 && int.TryParse(words[1], out var n):
                    var rows = new List<(Action Tap, Action Hold)>();
                    Texts(page, new List<string>(), rows);
                    if (n >= 1 && n <= rows.Count) rows[n - 1].Tap();
                    else Console.WriteLine($"[input] the page shown has {rows.Count} rows");
                    break;
                case "hold" when words.Length == 2 && int.TryParse(words[1], out var held):
                    var holds = new List<(Action Tap, Action Hold)>();
                    Texts(page, new List<string>(), holds);
                    if (held >= 1 && held <= holds.Count) holds[held - 1].Hold();
                    else Console.WriteLine($"[input] the page shown has {holds.Count} rows");
                    break;
                case "tap" when words.Length >= 2:
                    // The visible button with that text, else the topmost (last added) one with none laid over a label with it (a SkuButton's, a SegmentControl's segment): its Clicked handlers and its command run.
                    var label = line.Substring(4).Trim();
                    bool Named(string text) => string.Equals(text?.Trim(), label, StringComparison.OrdinalIgnoreCase);
                    var buttons = Descendants(page).OfType<Button>().Where(Visible).ToList();
                    if ((buttons.FirstOrDefault(b => Named(b.Text)) ?? buttons.LastOrDefault(b => string.IsNullOrEmpty(b.Text) && Descendants(b.Parent).OfType<Label>().Any(l => Visible(l) && Named(l.Text)))) is Button target) ((IButtonController)target).SendClicked();
                    else Console.WriteLine($"[input] the page shown has no button {label}");
                    break;
                case "toggle" when words.Length == 2 && int.TryParse(words[1], out var flipped):
                    var switches = new List<Switch>();
                    Texts(page, new List<string>(), new List<(Action, Action)>(), switches);
                    if (flipped >= 1 && flipped <= switches.Count) switches[flipped - 1].IsToggled = !switches[flipped - 1].IsToggled;
                    else Console.WriteLine($"[input] the page shown has {switches.Count} switches");
                    break;
                case "type" when words.Length >= 2:
                    var entry = Descendants(page).OfType<InputView>().FirstOrDefault(v => v is Entry or Editor && BoundNames(v).Any(b => b == words[1] || b.EndsWith("." + words[1])));
                    if (entry == null) { Console.WriteLine($"[input] the page shown has no entry bound to {words[1]}"); break; }
                    entry.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
                    entry.Text = words.Length > 2 ? line.Substring(line.IndexOf(words[1], 4) + words[1].Length).Trim() : "";
                    entry.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
                    break;
                case "show":
                    var lines = new List<string> { Describe(page) };
                    Texts(page, lines, new List<(Action, Action)>());
                    lines.AddRange(pages.AsEnumerable().Reverse().Skip(1).Where(p => p.ToolbarItems.Count > 0).Select(Toolbar)); // the outer pages' toolbars, in the action bar too
                    ShowMap(page, lines);
                    Console.WriteLine(string.Join(Environment.NewLine, lines.Select(l => "[show] " + l)));
                    break;
                case "location" when (words.Length == 3 || words.Length == 5 && words.Skip(3).All(w => float.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out _))) && double.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var latitude)
                    && double.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out var longitude):
                    var gps = (Android.Locations.LocationManager)AApplication.Context.GetSystemService(Context.LocationService);
                    var fix = new Android.Locations.Location(Android.Locations.LocationManager.GpsProvider)
                        { Latitude = latitude, Longitude = longitude, Accuracy = 5, Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() };
                    if (words.Length == 5) // speed in metres per second and bearing in degrees, as a GPS fix carries them
                        (fix.Speed, fix.Bearing) = (float.Parse(words[3], CultureInfo.InvariantCulture), float.Parse(words[4], CultureInfo.InvariantCulture));
                    gps.SetTestProviderLocation(Android.Locations.LocationManager.GpsProvider, fix);
                    break;
                case "push":
                    var messaging = app.GetTypes().FirstOrDefault(t => t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(Firebase.Messaging.FirebaseMessagingService.MessagingEvent)));
                    var push = new Intent(AApplication.Context, messaging).SetAction(Firebase.Messaging.FirebaseMessagingService.MessagingEvent);
                    string key = null; // a word without '=' goes on with the value before it
                    foreach (var word in words.Skip(1))
                        if (word.Contains('=') || key == null) push.PutExtra(key = word.Split('=', 2)[0], word.Contains('=') ? word.Split('=', 2)[1] : "");
                        else push.PutExtra(key, push.GetStringExtra(key) + " " + word);
                    AApplication.Context.StartService(push);
                    break;
                case "notification":
                    if (NotificationManager.Last?.ContentIntent is PendingIntent tapped) tapped.Send();
                    else Console.WriteLine("[input] no notification to tap");
                    break;
                case "map":
                    Map(words, page);
                    break;
                case "rotate": // the phone turns, to landscape and back: the screen's size and orientation turn, and the activity is told
                    var screen = AApplication.Context.Resources;
                    (screen.DisplayMetrics.WidthPixels, screen.DisplayMetrics.HeightPixels) = (screen.DisplayMetrics.HeightPixels, screen.DisplayMetrics.WidthPixels);
                    screen.Configuration.Orientation = screen.Configuration.Orientation == Android.Content.Res.Orientation.Landscape ? Android.Content.Res.Orientation.Portrait : Android.Content.Res.Orientation.Landscape;
                    foreground?.OnConfigurationChanged(screen.Configuration);
                    break;
                default:
                    // A button or toolbar item (of the page shown, else of the outer pages shown, innermost first) bound to that command is tapped (its Clicked handlers run too); else the page model's command runs.
                    if (Descendants(page).OfType<Button>().FirstOrDefault(b => b.IsVisible && Path(b, Button.CommandProperty) == line) is Button button) ((IButtonController)button).SendClicked();
                    else if (pages.AsEnumerable().Reverse().SelectMany(p => p.ToolbarItems).FirstOrDefault(i => Path(i, MenuItem.CommandProperty) == line) is ToolbarItem item) ((IMenuItemController)item).Activate();
                    else if (page?.BindingContext?.GetType().GetProperty(line)?.GetValue(page.BindingContext) is System.Windows.Input.ICommand command) command.Execute(null);
                    else Console.WriteLine($"[input] the page shown has no command {line}");
                    break;
            }
        }

        /// <summary>The pages shown, outermost first: the top of the modal stack, then the current page of each tabbed and navigation page, and the drawer's page while it is open (else the flyout's detail).</summary>
        static List<Page> Shown()
        {
            var pages = new List<Page>();
            for (var page = FApplication.Current?.MainPage?.Navigation.ModalStack.LastOrDefault(); page != null;
                page = page switch { FlyoutPage f => f.IsPresented ? f.Flyout : f.Detail, TabbedPage t => t.CurrentPage, NavigationPage n => n.CurrentPage, _ => null })
                pages.Add(page);
            return pages;
        }

        static Page Root(Page page) => page is NavigationPage navigation ? navigation.RootPage : page;

        /// <summary>The elements under one, in order, with the views of a table's cells.</summary>
        static IEnumerable<Element> Descendants(Element element) => (element is TableView table ? table.Root.SelectMany(s => s).OfType<ViewCell>().Select(c => (Element)c.View) : element?.LogicalChildren ?? Enumerable.Empty<Element>())
            .Where(e => e != null).SelectMany(e => Enumerable.Prepend(Descendants(e), e));

        /// <summary>What the page shows, in order: texts of labels, buttons and toolbar items (in brackets, with the command a line runs), entries and editors (with the name that `type` takes), switches, and
        /// the rows of its lists and tables (numbered as `row` takes them, each with its tap); its switches are gathered in that order, as `toggle` numbers them.</summary>
        static void Texts(Element element, List<string> lines, List<(Action Tap, Action Hold)> rows, List<Switch> switches = null)
        {
            switch (element)
            {
                case null:
                case VisualElement { IsVisible: false }:
                    return;
                case Page page when page.ToolbarItems.Count > 0 && lines.Count > 0:
                    lines.Add(Toolbar(page));
                    break;
                case Label label:
                    if (!string.IsNullOrWhiteSpace(label.FormattedText?.ToString() ?? label.Text)) lines.Add((label.FormattedText?.ToString() ?? label.Text).Replace("\n", " "));
                    return;
                case Button button:
                    if (!string.IsNullOrEmpty(button.Text) || Path(button, Button.CommandProperty) != null) lines.Add($"[{button.Text}] {Path(button, Button.CommandProperty)}".TrimEnd());
                    return;
                case InputView input when input is Entry or Editor:
                    var text = input is Entry entry ? entry.Text : ((Editor)input).Text;
                    lines.Add($"{BoundNames(input).FirstOrDefault() ?? "entry"}: {(string.IsNullOrEmpty(text) ? $"({input.Placeholder})" : text)}");
                    return;
                case Switch toggle:
                    lines.Add(toggle.IsToggled ? "(on)" : "(off)");
                    switches?.Add(toggle);
                    return;
                case ListView list:
                    // A row's tap goes to the first view in its native row (at its position, a group's header counting as one) with a click listener, else to the list.
                    ITemplatedItemsList<Cell> items = list.TemplatedItems;
                    var native = Natives(Xamarin.Forms.Platform.Android.Platform.GetRenderer(list)?.View).OfType<Android.Widget.ListView>().FirstOrDefault();
                    for (int g = 0, position = 0; g < (list.IsGroupingEnabled ? items.Count : 1); g++)
                    {
                        var group = list.IsGroupingEnabled ? items.GetGroup(g) : items;
                        position += list.IsGroupingEnabled ? 1 : 0;
                        for (var i = 0; i < group.Count; i++)
                        {
                            var (groupIndex, index, nativeRow) = (g, i, native?.GetChildAt(position++));
                            var cell = group[i];
                            Row(cell, () =>
                            {
                                if (Natives(nativeRow).Any(v => v.PerformClick())) return;
                                if (list.IsGroupingEnabled) list.NotifyRowTapped(groupIndex, index, null); else list.NotifyRowTapped(index, null);
                            }, () => { if (!Natives(nativeRow).Any(v => v.PerformLongClick())) ContextMenu(cell); }, lines, rows, switches);
                        }
                    }
                    return;
                case TableView table:
                    for (var s = 0; s < table.Root.Count; s++)
                        for (var r = 0; r < table.Root[s].Count; r++)
                        {
                            var (section, row) = (s, r);
                            var cell = table.Root[s][r];
                            Row(cell, () => table.Model.RowSelected(section, row), () => ContextMenu(cell), lines, rows, switches);
                        }
                    return;
            }
            if (element is View view) // the commands a tap on another view runs (a custom button's, a tap gesture's)
                lines.AddRange(Bound(view).Concat(view.GestureRecognizers.OfType<BindableObject>().SelectMany(Bound)).Where(b => typeof(System.Windows.Input.ICommand).IsAssignableFrom(b.Property.ReturnType)).Select(b => $"[] {b.Path}"));
            foreach (var child in element.LogicalChildren)
                Texts(child, lines, rows, switches);
        }

        /// <summary>A row held down: its cell's context actions are offered as the dialogs' action sheet, which waits for the user's choice.</summary>
        static async void ContextMenu(Cell cell)
        {
            if (cell.ContextActions.Count == 0) { Console.WriteLine("[input] the row has no menu"); return; }
            var chosen = await Acr.UserDialogs.UserDialogs.Instance.ActionSheetAsync(null, null, null, cell.ContextActions.Select(a => a.Text).ToArray());
            (cell.ContextActions.FirstOrDefault(a => a.Text == chosen) as IMenuItemController)?.Activate();
        }

        static string Toolbar(Page page) => string.Join(" ", page.ToolbarItems.Select(i => $"[{i.Text}] {Path(i, MenuItem.CommandProperty)}"));

        /// <summary>Whether the element and those it is in are visible.</summary>
        static bool Visible(Element element) => element is not VisualElement { IsVisible: false } && (element.Parent is not Element parent || Visible(parent));

        /// <summary>A native view and the views under it, in order.</summary>
        static IEnumerable<Android.Views.View> Natives(Android.Views.View view) => view == null ? Enumerable.Empty<Android.Views.View>()
            : Enumerable.Prepend(view is Android.Views.ViewGroup group ? Enumerable.Range(0, group.ChildCount).SelectMany(i => Natives(group.GetChildAt(i))) : Enumerable.Empty<Android.Views.View>(), view);

        static void Row(Cell cell, Action tap, Action hold, List<string> lines, List<(Action Tap, Action Hold)> rows, List<Switch> switches)
        {
            rows.Add((tap, hold));
            var texts = new List<string>();
            if (cell is TextCell textCell) texts.AddRange(new[] { textCell.Text, textCell.Detail }.Where(t => !string.IsNullOrEmpty(t)));
            else if (cell is ViewCell viewCell) Texts(viewCell.View, texts, new List<(Action, Action)>(), switches);
            if (texts.Count == 0) texts.Add(cell.BindingContext?.GetType().GetProperty("Name")?.GetValue(cell.BindingContext)?.ToString() ?? cell.BindingContext?.ToString());
            lines.Add($"row {rows.Count}: {string.Join(" | ", texts)}");
        }

        /// <summary>The page model members an entry's text is bound to: by its own Text binding, or by the cell or composite view that holds it.</summary>
        static IEnumerable<string> BoundNames(InputView input)
        {
            var names = new List<string> { Path(input, input is Entry ? Entry.TextProperty : Editor.TextProperty) };
            var holder = input.Parent;
            while (holder != null && !(holder is Cell or ContentView or Page)) holder = holder.Parent;
            if (holder is Cell or ContentView)
                names.AddRange(Bound(holder).Select(b => b.Path));
            return names.Where(n => n != null);
        }

        /// <summary>The bindable properties of an object that are bound, with their binding's path.</summary>
        static IEnumerable<(BindableProperty Property, string Path)> Bound(BindableObject target) =>
            target.GetType().GetProperties(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy).Where(p => p.PropertyType == typeof(BindableProperty)).Select(p => p.GetValue(null))
                .Concat(target.GetType().GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy).Where(f => f.FieldType == typeof(BindableProperty)).Select(f => f.GetValue(null)))
                .Cast<BindableProperty>().Distinct().Select(p => (p, Path(target, p))).Where(b => b.Item2 != null);

        /// <summary>The path of the binding set on a property (Xamarin.Forms keeps it internal).</summary>
        static string Path(BindableObject target, BindableProperty property)
        {
            var context = typeof(BindableObject).GetMethod("GetContext", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, new object[] { property });
            return (context?.GetType().GetField("Binding")?.GetValue(context) as Binding)?.Path;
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
                    return text + " drawer: " + Describe(flyout.Flyout) + Rows(flyout.Flyout) + (flyout.IsPresented ? " (open)" : "") + " detail: " + Describe(flyout.Detail);
                default:
                    return text;
            }
        }
    }
}
