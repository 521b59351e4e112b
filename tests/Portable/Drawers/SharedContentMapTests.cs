/*
 * Checks that the external-share map plugin moves the map's key camera when a ShowEntitiesMessage
 * is published on the hub it was given. One shared waypoint centres the camera on it at zoom 12. A
 * waypoint plus a two-point geofence give visible bounds that hold both the waypoint and a
 * geofence point.
 */
using DalleVik.Portable;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Map.Mapbox;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.PageModels.MapTab.MapPlugins;
using Prism.Events;
using Xunit;

namespace DalleVik.Tests.Portable.Drawers
{
    public class SharedContentMapTests
    {
        [Fact]
        public async System.Threading.Tasks.Task SharedItemsBringTheMapCameraToThem()
        {
            // The assertions that follow each Publish read the camera at once, so they rely on the
            // plugin handling the message before Publish returns.
            var hub = new EventHub(new EventAggregator());
            var plugin = new ExternalShareMapPlugin(hub);
            var map = new MapViewModel((IThreadInvocationHelper)null);
            await plugin.Initialize(map);
            var lake = new Waypoint { GeoCoordinate = new GeoCoordinate(46.8, -92.1) };
            var trail = new Geofence { Points = { new GeoCoordinate(45.0, -93.5), new GeoCoordinate(45.2, -93.2) } };

            hub.Publish(new ShowEntitiesMessage(new IShareableModel[] { lake }));
            // The last argument compares the latitudes to six decimal places.
            Assert.Equal(46.8, map.KeyTargetCamera.Center.Latitude, 6);
            Assert.Equal(12f, map.KeyTargetCamera.Zoom);

            hub.Publish(new ShowEntitiesMessage(new IShareableModel[] { lake, trail }));
            var shown = map.KeyTargetCamera.VisibleBounds;
            Assert.True(shown.Contains(new Position(46.8, -92.1)) && shown.Contains(new Position(45.0, -93.5)));
            // Keeps the plugin reachable until the end, so it cannot be collected while messages
            // are published; Prism events hold subscribers weakly by default.
            System.GC.KeepAlive(plugin);
        }
    }
}
