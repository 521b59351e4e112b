/*
 * Runs ride recording on Android through a bound foreground service. StartService binds the
 * service and fails when it has not connected in time. Later start, stop and external GPS calls
 * are forwarded only while the connection reports connected, and otherwise do nothing. Position
 * updates come from two sources, a static service handler event and the connection's client
 * listener, and both raise OnGpsUpdate. Recorded positions are read back by parsing a log file
 * rather than asking the service.
 */
using DalleVik.Droid.LocalServices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using DalleVik.Portable;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.Services;
using DalleVik.Portable.Storage;
using Android.OS;
using Android.Util;

[assembly: Xamarin.Forms.Dependency(typeof(SubRideRecordingService))]
namespace DalleVik.Droid.LocalServices
{
    public class SubRideRecordingService : ISubRideRecordingService
    {
        public event GpsUpdateEventHandler OnGpsUpdate = (a) => { };

        private readonly ILocationService locationService;
        private readonly PositionDetailsParser parser;

        private RideRecordingForegroundServiceConnection serviceConnection;

        private static readonly string LOGTAG = typeof(SubRideRecordingService).FullName;

        public SubRideRecordingService(ILocationService locationService, PositionDetailsParser parser)
        {
            this.locationService = locationService;
            this.parser = parser;


            // Subscribing to this static event keeps the instance reachable for as long as the
            // handler's event is.
            RideRecordingForegroundServiceHandler.OnUpdatedPosition += (s, e) => 
            {
                OnGpsUpdate?.Invoke(e);
            };


            var listener = new RideRecordingForegroundServiceClientListener();
            listener.OnUpdatedPosition += (s, e) =>
            {
                OnGpsUpdate?.Invoke(e);
            };
            // The same connection object is used for binding, unbinding and every worker command.
            serviceConnection = new RideRecordingForegroundServiceConnection(listener);
        }

        public async Task StartService()
        {
            BoundForegroundServiceBase.StartBoundService(Android.App.Application.Context, typeof(RideRecordingForegroundService), serviceConnection, false);

            Log.Info("ServiceLog", "StartServiceA " + serviceConnection.IsConnected.ToString());
            await serviceConnection.ServiceReady.Timeout(7000);
            Log.Info("ServiceLog", "StartServiceB " + serviceConnection.IsConnected.ToString());
            // Success is decided only by IsConnected after the wait. A service that has not
            // connected raises a user-facing exception carrying the stale-location alert text.
            if(serviceConnection.IsConnected == false)
            {
                //Service process didn't connect in time.
                Log.Info("ServiceLog", "Service did not connect in time");
                throw new UserReadyException("Phone Not Ready", GlobalAlert.LocationStale.GetDisplayValue());
            }
        }

        public async Task StopService()
        {
            Log.Info("ServiceLog", "SubRideRecordingService.StopService()");
            // The worker is stopped before the service is unbound, so it is not left running after
            // the connection has been dropped.
            await StopRecording();
            await Task.Delay(0);
            BoundForegroundServiceBase.StopBoundForegroundService(Android.App.Application.Context, typeof(RideRecordingForegroundService), serviceConnection);
        }

        public async Task StartRecording(RideRecording activeRide)
        {
            Log.Info("ServiceLog", $"SubRideRecordingService.StartRecording('{activeRide?.Name}')");
            await Task.Delay(0);
            // When the service is not connected the call returns without doing anything, and the
            // caller gets no signal.
            if (serviceConnection.IsConnected)
            {
                serviceConnection.StartServiceWorker(activeRide, activeRide.PositionsFile);
            } 
        }

        public async Task StopRecording()
        {
            Log.Info("ServiceLog", "SubRideRecordingService.StopRecording()");
            await Task.Delay(0);
            if (serviceConnection.IsConnected)
            {
                serviceConnection.StopServiceWorker();
            }
        }

        public async Task<IEnumerable<PositionDetail>> GetRecording(DateTime after, string logFile)
        {
            try 
            { 
                // Keeps only positions strictly later than the given time. Any exception, such as
                // an unreadable file, a parse failure or a position with no DateTime, produces an
                // empty array instead.
                return (await parser.ParseFile(logFile)).Where(p => p.DateTime.Value.Ticks > after.Ticks).ToArray();
            }
            catch (Exception)
            {
                return new PositionDetail[0];
            }
            
        }

        public bool PlatformSupportsRideRecordingService()
        {
            // The ride recording service is only offered from API level 20 upward.
            return Build.VERSION.SdkInt >= BuildVersionCodes.KitkatWatch;
        }

        public async Task TakeExternalGPS(LocationUpdateMessage update)
        {
            await Task.Delay(0);
            // Updates without a position are dropped before the connection is checked.
            if(update?.Position == null)
            {
                return;
            }
            if (serviceConnection.IsConnected)
            {
                try
                {
                    if (serviceConnection.IsConnected)
                    {
                        // Exceptions from forwarding are swallowed, so a failed hand-off loses
                        // only that one update.
                        serviceConnection.ProcessExternalGps(update);
                    }
                }
                catch (Exception)
                { 
                }
            }
        }

        public PositionDetail GetGoodLocation()
        {
            // Returns null instead of a possibly stale position when the location service has no
            // valid current fix.
            if (!locationService.HasValidCurrentLocation())
            {
                return null;
            }
            return this.locationService.GetCurrentLocation();
        }
    }
}
