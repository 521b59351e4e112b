/*
 * A single test starts the stub backend, points the trail API and sign-in domain at it, and starts
 * the app in this process on a fresh data folder. It then builds the condition-location drawer's
 * view model from fakes and a real EventHub, with subscribers recording every marker and tab-bar
 * message, and runs the rating command to the end. The recorded messages and the popup state then
 * show how the drawer finished; the two settings are restored in finally.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalleVik.Portable;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Map.Mapbox;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Pages;
using DalleVik.Portable.Services;
using DalleVik.Tests.Droid;
using Xunit;
using static DalleVik.Tests.Backend.BackendVehiclesJobTests;
using static DalleVik.Tests.Portable.Rides.RideRecordingJobTests;

namespace DalleVik.Tests.Portable.Drawers
{
    [Collection("BackendVehiclesJobTests")]
    public class SetConditionLocationDrawerTests
    {
        /// <summary>A rating sent from the drawer and accepted by the service closes the drawer without the Error state or a marker reset, and enables the button bar's button again.</summary>
        [Fact]
        public async Task A_condition_report_the_service_accepts_shows_no_error_and_leaves_the_marker()
        {
            // StartBackend, imported from BackendVehiclesJobTests, returns the backend's root
            // address.
            var root = await StartBackend();
            var (trail, oidc) = (AppConfig.Settings.TrailApiBaseUrl, AppConfig.Settings.Auth0DomainName);
            (AppConfig.Settings.TrailApiBaseUrl, AppConfig.Settings.Auth0DomainName) = (root + "/trail/", root.Replace("http://", "") + "/oidc");
            try
            {
                // A new temporary data folder gives this start of the app an empty store.
                Environment.SetEnvironmentVariable("DALLEVIK_DATA", System.IO.Directory.CreateTempSubdirectory().FullName);
                // InProcessApp.Start returns null when the app has started.
                Assert.Null(await InProcessApp.Start());
                // A real EventHub over Prism's aggregator is used so that messages published by
                // the drawer reach the recording subscribers.
                var hub = new EventHub(new Prism.Events.EventAggregator());
                var markers = new List<SetLocationMarkerMessageType>();
                var buttons = new List<TabBarMessageType>();
                hub.Subscribe<SetLocationMarkerMessage>(m => markers.Add(m.MessageType));
                hub.Subscribe<TabBarMessage>(m => buttons.Add(m.Type));
                var drawer = new SetConditionLocationBottomDrawerViewModel(Fake<IKeyboardService>(), null, Fake<IAuthStateService>(), Fake<IRidingConditionsService>(),
                    Fake<IRiderProfileServiceClient>(("GetRiderProfile", Task.FromResult(new RiderProfile { Nickname = "Ann" }))), null,
                    TinyIoC.TinyIoCContainer.Current.Resolve<DeviceInformationServiceBase>(), hub);
                // Every screen point maps to the same coordinate, so the drawer always has a
                // location to report.
                var map = new MapViewModel((DalleVik.Portable.Extensions.IThreadInvocationHelper)null) { GetLatLonFunc = (x, y) => new GeoCoordinate(45.0, -93.0) };
                await drawer.OnNavigatedTo(new SetConditionLocationBottomDrawerViewModelArguments(80, null, null, map));

                var rate = drawer.SetRatingCommand;
                rate.Execute(null);
                // WaitAsync throws a TimeoutException if the command has not finished within 10
                // seconds.
                await rate.LastExecutionStatus.WaitAsync(TimeSpan.FromSeconds(10));

                Assert.NotEqual(RidingConditionsPopupState.Error, drawer.PopupState);
                Assert.DoesNotContain(SetLocationMarkerMessageType.Reset, markers);
                Assert.Contains(TabBarMessageType.EnableButton, buttons);
            }
            finally
            {
                (AppConfig.Settings.TrailApiBaseUrl, AppConfig.Settings.Auth0DomainName) = (trail, oidc);
            }
        }
    }
}
