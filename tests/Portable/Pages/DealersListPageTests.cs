/*
 * Two tests of the dealer screens, run on the host's main loop that MainLoop starts. The first
 * builds the dealers page the way navigation would. It pairs a DealersListPageModel (faked
 * location and network) with the page type resolved for it and runs the model's navigated-to hook.
 * It then waits on the main loop for the list to fill, and compares its rows with the model's
 * dealers while collecting binding failures. The second runs the dealers search model's search
 * command with two faked dealers and checks the order of the results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Pages;
using DalleVik.Portable.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml.Diagnostics;
using Xunit;
using XLabs.Platform.Services;
using static DalleVik.Tests.Portable.Rides.RideRecordingJobTests;

namespace DalleVik.Tests.Portable.Pages
{
    /// <summary>Runs with the app tests, which share the host's main loop and the page models' container.</summary>
    [Collection("BackendVehiclesJobTests")]
    public class DealersListPageTests
    {
        /// <summary>
        /// True when the page is the element itself or one of its ancestors; the walk up Parent
        /// ends with false at a null parent (&amp;&amp; binds before ||).
        /// </summary>
        static bool In(Element element, Page page) => element == page || element != null && In(element.Parent, page);

        /// <summary>"Contact dealer" opens the dealers page, which lists the dealers its page model finds near the rider, each row opening that dealer, and every binding finds its member.</summary>
        [Fact]
        public async Task ContactDealerOpensThePageListingTheDealersNearTheRider()
        {
            var main = MainLoop();
            // The list is read on the main loop, where the page model's changes reach it (reading it elsewhere may catch it amid a reset).
            Task<T> OnMain<T>(Func<T> read)
            {
                var done = new TaskCompletionSource<T>();
                // An exception from read is handed to the awaiting test instead of being thrown on
                // the loop.
                main.Post(() => { try { done.SetResult(read()); } catch (Exception e) { done.SetException(e); } });
                return done.Task;
            }
            // BindingFailed can be raised on any thread, so the list is locked both where it is
            // filled and where it is read.
            var failures = new List<(Element Target, string Failure)>();
            // Only errors whose target is an Element are kept, with the message filled in from its
            // arguments.
            EventHandler<BindingBaseErrorEventArgs> failed = (_, e) => { if (e is BindingErrorEventArgs b && b.Target is Element t) lock (failures) failures.Add((t, string.Format(e.Message, e.MessageArgs))); };
            // BindingDiagnostics.BindingFailed is static, so the handler is removed in finally;
            // otherwise later tests would keep adding to this list.
            BindingDiagnostics.BindingFailed += failed;
            try
            {
                // The fakes answer only the members named: location on and valid at 47.61,
                // -122.33, network reachable. The model's other dependencies are null.
                var model = new DealersListPageModel(null,
                    Fake<ILocationService>(("IsLocationServiceEnabled", true), ("HasValidCurrentLocation", true), ("GetCurrentLocation", new PositionDetail { Latitude = 47.61, Longitude = -122.33 })),
                    Fake<INetwork>(("IsReachable", Task.FromResult(true))), null, null);
                // The page type is resolved from the model type and built with the model as its
                // constructor argument.
                var page = (Page)Activator.CreateInstance(PageModelBase.ResolveToPageType(typeof(DealersListPageModel)), model);
                page.BindingContext = model;
                // OnNavigatedTo is non-public, so it is reached by reflection. Awaiting the Task
                // it returns lets the model's navigated-to work finish as a forward navigation.
                await (Task)typeof(PageModelBase).GetMethod("OnNavigatedTo", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(model, new object[] { new PageModelNavigationEventArgs(null, PageModelNavigationMode.Forward) });

                var list = Assert.IsType<ListView>(((ContentPage)page).Content);
                var groups = (ITemplatedItemsList<Cell>)list.TemplatedItems;
                // Polls up to 100 times, 50 ms apart (about 5 s), until the list has at least two
                // groups, because the dealers are read from the group at index 1.
                for (int i = 0; i < 100 && await OnMain(() => groups.Count) < 2; i++)
                    await Task.Delay(50);
                // Rows are read on the main loop, and each cell must be a TextCell.
                var rows = await OnMain(() => { var dealers = groups.GetGroup(1); return Enumerable.Range(0, dealers.Count).Select(i => (TextCell)dealers[i]).ToList(); });
                // Names must match the model's dealers in the same order.
                Assert.Equal(model.Dealers.Select(d => d.Name), rows.Select(r => r.Text));
                Assert.Equal(8, rows.Count);
                // Every row must hold the very command instance the model exposes, not a copy.
                Assert.All(rows, r => Assert.Same(model.ShowDealerRecordCommand, r.Command));
                // Failures from elements outside this page's tree, such as those of other tests,
                // are ignored.
                lock (failures)
                    Assert.Empty(failures.Where(f => In(f.Target, page)).Select(f => f.Failure));
            }
            finally
            {
                BindingDiagnostics.BindingFailed -= failed;
            }
        }

        /// <summary>The dealers search run before anything is typed lists every dealer, nearest first.</summary>
        [Fact]
        public void SearchingDealersBeforeTypingListsThemAll()
        {
            MainLoop();
            // From the rider at 47.61, -122.33, Ridgeline (47.62) is 0.01° of latitude away and
            // Lakeside (47.7, -122.3) 0.09°, so Ridgeline must come first.
            var dealers = new[] { new Dealer { Name = "Lakeside Motors", GeoCoordinate = new GeoCoordinate(47.7, -122.3) }, new Dealer { Name = "Ridgeline Cycle", GeoCoordinate = new GeoCoordinate(47.62, -122.33) } };
            // The fake answers by method name, so the AllDealers property is named by its getter,
            // get_AllDealers.
            var model = new DealersSearchPageModel(Fake<IDealerService>(("get_AllDealers", dealers)),
                Fake<ILocationService>(("HasValidCurrentLocation", true), ("GetCurrentLocation", new PositionDetail { Latitude = 47.61, Longitude = -122.33 })), null, null, null, null) { HasLocationEnabled = true };

            model.SearchCommand.Execute(null);

            Assert.Equal(new[] { "Ridgeline Cycle", "Lakeside Motors" }, model.Results.Select(d => d.Name));
        }
    }
}
