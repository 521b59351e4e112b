/*
 * Checks that a vehicle data location page model built with a DispatchProxy navigation stand
 * navigates to the activation page model when its request access command runs; the stand's
 * NavigatedTo task reports the page model type it was sent to.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using DalleVik.Portable;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Services;
using Xunit;
using static DalleVik.Tests.Portable.Rides.RideRecordingJobTests;
using Stand = DalleVik.Tests.Portable.Misc.MiscJobTests.Stand;

namespace DalleVik.Tests.Portable.Vehicle
{
    /// <summary>
    /// Sharing this xUnit collection keeps these tests from running in parallel with the others in
    /// it, which matters because the registrations below go into the process-wide TinyIoC
    /// container.
    /// </summary>
    [Collection("BackendVehiclesJobTests")]
    public class VehicleDataLocationPageTests
    {
        /// <summary>Without rider access, request access opens the RIDE COMMAND+ activation page, as the garage and owner controls do in its place, not this page again.</summary>
        [Fact]
        public async Task Request_access_without_rider_access_opens_the_activation_page()
        {
            // Both registrations go into the shared container before the page model is built, and
            // they stay there for later tests.
            TinyIoC.TinyIoCContainer.Current.Register(Acr.UserDialogs.UserDialogs.Instance);
            TinyIoC.TinyIoCContainer.Current.Register<LocalyticsXamarin.Forms.ILocalyticsXamarinForms>(new LocalyticsXamarin.Forms.LocalyticsXamarinForms());
            var navigation = DispatchProxy.Create<INavigationService, Stand>();
            var page = new VehicleDataLocationPageModel(null, navigation, Fake<IFeatureService>());

            page.RequestAccessCommand.Execute(null);

            // WaitAsync caps the wait at ten seconds, so a command that never navigates fails with
            // a timeout instead of hanging; the cast back to Stand reaches the proxy's recorded
            // navigation.
            Assert.Equal(typeof(RideCommandPlusActivationPageModel), await ((Stand)(object)navigation).NavigatedTo.Task.WaitAsync(TimeSpan.FromSeconds(10)));
        }
    }
}
