/*
 * Drives a vehicle settings page model through its non-public OnNavigatedTo with faked services.
 * It then replays an app-foreground message through the handler the page model passed to the fake
 * event hub, and checks that the connecting spinner is still shown after that rescan.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using DalleVik.Portable;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Services;
using Xunit;
using static DalleVik.Tests.Portable.Rides.RideRecordingJobTests;
using Stand = DalleVik.Tests.Portable.Misc.MiscJobTests.Stand;

namespace DalleVik.Tests.Portable.Vehicle
{
    public class VehicleSettingsPageTests
    {
        /// <summary>The app coming back to the foreground while the first scan's spinner is up scans again, and the spinner stays up.</summary>
        [Fact]
        public async Task A_rescan_on_returning_to_the_foreground_keeps_the_searching_spinner_up()
        {
            TinyIoC.TinyIoCContainer.Current.Register(Acr.UserDialogs.UserDialogs.Instance);
            // Geofencing is on and the integration properties are empty; the same Guid is passed
            // on navigation, so the page can find this vehicle among the faked garage members.
            var vehicle = new DalleVik.Portable.Models.Vehicle { Guid = Guid.NewGuid(), IsGeofenceEnabled = true, VehicleIntegrationProperties = new VehicleIntegrationProperties() };
            var hub = Fake<IEventHub>();
            var page = new VehicleSettingsPageModel(Fake<IMiniZeusService>(), null, null,
                Fake<IGeofenceService>(("GetGeofences", Task.FromResult<IEnumerable<Geofence>>(new Geofence[0]))), Fake<IGarageService>(("get_GarageMembers", new IGarageable[] { vehicle })),
                Fake<IThreadInvocationHelper>(), null, Fake<IFeatureService>(), hub, null);
            // OnNavigatedTo is non-public on PageModelBase, so it is invoked by reflection and the
            // Task it returns is awaited.
            await (Task)typeof(PageModelBase).GetMethod("OnNavigatedTo", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(page, new object[] { new PageModelNavigationEventArgs(vehicle.Guid, PageModelNavigationMode.Forward) });
            Assert.True(page.ShowConnectingSpinner);

            // The hub fake records every call, so the only call argument that is an
            // Action<AppStateChangedMessage> is the subscription the page model made; Single fails
            // the test if there is none or several.
            var appState = ((Stand)(object)hub).Calls.Select(c => c.Args?.FirstOrDefault()).OfType<Action<AppStateChangedMessage>>().Single();
            appState(new AppStateChangedMessage { IsForeground = true });

            Assert.True(page.ShowConnectingSpinner);
        }
    }
}
