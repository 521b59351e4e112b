/*
 * Exercises Xamarin.Forms views and pages of the app on a main loop: each test posts its work
 * there, hands the outcome or exception back through a TaskCompletionSource, and asserts on the
 * test thread after at most twenty seconds. The page tests first fill the global TinyIoC container
 * with the services the pages resolve and set the static main activity. They cover a gallery whose
 * item list is replaced, a popup's keyboard subscriptions across appearing and disappearing, the
 * home page's arc drawing, and a disabled button's tap, whose alert is caught by a proxy around
 * the dialog service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalleVik.Portable;
using Xamarin.Forms;
using Xunit;
using static DalleVik.Tests.Portable.Rides.RideRecordingJobTests;

namespace DalleVik.Tests.Portable.Ui
{
    /// <summary>
    /// Sharing an xUnit collection runs these tests one after another with that collection's tests,
    /// never alongside them, while these change the global container, the dialog instance and the
    /// static activity.
    /// </summary>
    [Collection("BackendVehiclesJobTests")]
    public class GalleryViewTests
    {
        /// <summary>A gallery given a second list shows that list's pages and one dot for each, not the first list's.</summary>
        [Fact]
        public async Task ASecondListReplacesThePagesAndDots()
        {
            var main = MainLoop();
            var done = new TaskCompletionSource<(List<View> Pages, int Dots)>();
            var second = new List<ContentView> { new ContentView(), new ContentView() };
            main.Post(() =>
            {
                try
                {
                    var gallery = new GalleryView(300, showPageIndicatorDots: true, showArrows: false)
                    {
                        ItemSource = new List<ContentView> { new ContentView(), new ContentView(), new ContentView() }
                    };
                    gallery.OnSwipeLeft();
                    gallery.OnSwipeLeft();
                    gallery.ItemSource = second;
                    // The content grid's first child holds the pages and its second child the
                    // dots.
                    var grids = ((Grid)gallery.Content).Children;
                    done.SetResult((((Grid)grids[0]).Children.ToList(), ((StackLayout)grids[1]).Children.Count));
                }
                catch (Exception e) { done.SetException(e); }
            });
            var (pages, dots) = await done.Task.WaitAsync(TimeSpan.FromSeconds(20));

            // The pages are exactly the second list's views, in order, and one dot is shown per
            // page.
            Assert.Equal(second, pages);
            Assert.Equal(2, dots);
        }

        sealed class Keyboard : DalleVik.Portable.Services.IKeyboardService
        {
            public event EventHandler<DalleVik.Portable.Services.KeyboardHeightEventArgs> KeyboardShowing;
            public event EventHandler<DalleVik.Portable.Services.KeyboardHeightEventArgs> KeyboardHiding;
            /// <summary>
            /// Counts handlers on both events, so one subscriber per event gives 2.
            /// </summary>
            public int Listeners => (KeyboardShowing?.GetInvocationList().Length ?? 0) + (KeyboardHiding?.GetInvocationList().Length ?? 0);
            public void HideKeyboard() { }
            public void StartListening() { }
            public void StopListening() { }
        }

        /// <summary>The app's services that the pages below resolve as they are built, registered as the app registers them.</summary>
        static void RegisterPageServices()
        {
            // Each call registers these in the process-wide container, replacing what an earlier
            // test registered.
            TinyIoC.TinyIoCContainer.Current.Register<DalleVik.Portable.Common.Events.IEventHub>(new DalleVik.Portable.Common.Events.EventHub(new Prism.Events.EventAggregator()));
            TinyIoC.TinyIoCContainer.Current.Register<DalleVik.Portable.Extensions.IThreadInvocationHelper, DalleVik.Portable.Extensions.ThreadInvocationHelper>();
            TinyIoC.TinyIoCContainer.Current.Register<Acr.XamForms.Mobile.IO.IFileSystem, Acr.XamForms.Mobile.IO.FileSystemImpl>();
            TinyIoC.TinyIoCContainer.Current.Register<DalleVik.Portable.Graphics.GraphicsService>(new DalleVik.Droid.DroidGraphicsService(new DalleVik.Portable.Services.XamarinEssentialsService(), new Android.App.Application(), new DalleVik.Portable.Extensions.ThreadInvocationHelper()));
        }

        /// <summary>The riding conditions popup listens to the keyboard only while it is shown: once after it appears again, not at all once it is gone.</summary>
        [Fact]
        public async Task TheRidingConditionsPopupListensToTheKeyboardOnlyWhileShown()
        {
            var main = MainLoop();
            var done = new TaskCompletionSource<(int Shown, int Gone, int ShownAgain)>();
            main.Post(() =>
            {
                try
                {
                    RegisterPageServices();
                    // Sets the static MainActivity.Activity through reflection before the page is
                    // built.
                    typeof(DalleVik.Droid.MainActivity).GetProperty(nameof(DalleVik.Droid.MainActivity.Activity)).SetValue(null, new DalleVik.Droid.MainActivity());
                    var keyboard = new Keyboard();
                    var model = new DalleVik.Portable.PageModels.RidingConditionsPopupModel(null, null, null, null, null, null, keyboard, null);
                    var popup = new DalleVik.Portable.Pages.RidingConditionsPopup(model, keyboard, new DalleVik.Droid.Services.DroidDeviceInformationService());
                    // Subscriptions are counted after appearing, after disappearing and after
                    // appearing again; (2, 0, 2) means disappearing removes both handlers and
                    // reappearing adds them back once, not twice.
                    popup.SendAppearing();
                    var shown = keyboard.Listeners;
                    popup.SendDisappearing();
                    var gone = keyboard.Listeners;
                    popup.SendAppearing();
                    done.SetResult((shown, gone, keyboard.Listeners));
                }
                catch (Exception e) { done.SetException(e); }
            });

            Assert.Equal((2, 0, 2), await done.Task.WaitAsync(TimeSpan.FromSeconds(20)));
        }

        /// <summary>The home page built without an event hub still draws its arc when its canvas is painted.</summary>
        [Fact]
        public async Task TheHomePageBuiltWithoutAnEventHubDrawsItsArc()
        {
            var main = MainLoop();
            var done = new TaskCompletionSource<byte>();
            main.Post(() =>
            {
                try
                {
                    RegisterPageServices();
                    TinyIoC.TinyIoCContainer.Current.Register(Fake<DalleVik.Portable.Services.ConnectedVehicle.IConnectedVehicleIgnitionSecurityService>());
                    typeof(DalleVik.Droid.MainActivity).GetProperty(nameof(DalleVik.Droid.MainActivity.Activity)).SetValue(null, new DalleVik.Droid.MainActivity());
                    TinyIoC.TinyIoCContainer.Current.Register<DalleVik.Portable.Services.DeviceInformationServiceBase, DalleVik.Droid.Services.DroidDeviceInformationService>();
                    var page = new DalleVik.Portable.Pages.HomePage();
                    // SkiaArc is a private field, so it is read through reflection.
                    var arc = (SkiaSharp.Views.Forms.SKCanvasView)typeof(DalleVik.Portable.Pages.HomePage).GetField("SkiaArc", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(page);
                    arc.Layout(new Rectangle(0, 0, 200, 100));
                    byte alpha = 0;
                    // The handler snapshots the painted surface and keeps the alpha of the pixel
                    // at the horizontal middle, 10 pixels from the top.
                    arc.PaintSurface += (sender, e) =>
                    {
                        using var shown = SkiaSharp.SKBitmap.FromImage(e.Surface.Snapshot());
                        alpha = shown.GetPixel(100, 10).Alpha;
                    };
                    arc.InvalidateSurface();
                    // The result is taken right after InvalidateSurface, so the paint must happen
                    // within that call; otherwise alpha is still 0 and the check for 255 fails.
                    done.SetResult(alpha);
                }
                catch (Exception e) { done.SetException(e); }
            });

            Assert.Equal(255, await done.Task.WaitAsync(TimeSpan.FromSeconds(20)));
        }

        /// <summary>The dialogs as the stand-in shows them, each alert's message kept; any other test that takes them up meanwhile gets the same dialogs.</summary>
        public class KeptAlerts : System.Reflection.DispatchProxy
        {
            public Acr.UserDialogs.IUserDialogs Shown;
            public readonly System.Collections.Concurrent.ConcurrentQueue<string> Alerts = new();

            protected override object Invoke(System.Reflection.MethodInfo method, object[] args)
            {
                // Methods whose name starts with Alert have their first argument recorded, as null
                // if it is not a string; every call is then passed on to Shown, which must be set
                // before any call.
                if (method.Name.StartsWith("Alert"))
                    Alerts.Enqueue(args[0] as string);
                return method.Invoke(Shown, args);
            }
        }

        /// <summary>A tap on a disabled button that has a disabled text shows that text and runs no command.</summary>
        [Fact]
        public async Task ATapOnADisabledButtonShowsItsDisabledText()
        {
            var main = MainLoop();
            var done = new TaskCompletionSource<(bool Ran, bool Alerted)>();
            main.Post(async () =>
            {
                // The dialog instance in use is saved so the finally block can put it back for
                // later tests.
                var shown = Acr.UserDialogs.UserDialogs.Instance;
                try
                {
                    RegisterPageServices();
                    // DispatchProxy.Create needs a non-abstract, non-sealed proxy class with a
                    // parameterless constructor, which KeptAlerts is.
                    var dialogs = System.Reflection.DispatchProxy.Create<Acr.UserDialogs.IUserDialogs, KeptAlerts>();
                    ((KeptAlerts)(object)dialogs).Shown = shown;
                    Acr.UserDialogs.UserDialogs.Instance = dialogs;
                    var ran = false;
                    var sku = new DalleVik.Portable.Controls.SkuButton { CommandDisabledText = "Not now", Command = new CommandEx(() => ran = true) };
                    sku.IsButtonEnabled = false;
                    ((IButtonController)sku.Children.OfType<Button>().Last()).SendClicked();
                    // Waits two fade timeouts to give the alert time to be raised before checking.
                    await Task.Delay(2 * DalleVik.Portable.Controls.SkuButton.FadeTimeout);
                    done.SetResult((ran, ((KeptAlerts)(object)dialogs).Alerts.Contains("Not now")));
                }
                catch (Exception e) { done.SetException(e); }
                finally { Acr.UserDialogs.UserDialogs.Instance = shown; }
            });

            Assert.Equal((false, true), await done.Task.WaitAsync(TimeSpan.FromSeconds(20)));
        }
    }
}
