/*
 * Keeps the rider's location in sync with a buddy-tracking server during a group ride, and
 * predicts where nearby riders are between server replies. StartGroupRideTracking subscribes to
 * LocationUpdateMessage and starts two timers. Each message runs UpdateLocation, which PUTs the
 * rider's position and stores the server's reply in lastRiderDtoResponse. One timer publishes a
 * manual update when no server request has started for over four seconds. The other moves every
 * rider in the stored reply along its speed and heading, then publishes a BuddyTrackUpdateMessage.
 * After the first reply, the rider creates or joins the Highlander group.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.Services;
using DalleVik.Portable.Storage;
using Splat;

namespace DalleVik.Portable
{
    public class BuddyTrackServiceBase : IMessenger, IEnableLogger {
	    /// <summary>
	    /// Period in milliseconds of the manual-update check timer.
	    /// </summary>
	    const int UpdateInterval = 2000;
	    /// <summary>
	    /// Period of the extrapolation timer, and the initial delay of both timers, in
	    /// milliseconds.
	    /// </summary>
	    const int ExtrapolationInterval = 1000;
	    const int MaxExtrapolationTime = 1000 * 12;
	    
	    IMapOperations mapOperations;
        Timer updateBuddiesTimer;
        Timer pulseServerUpdates;
        /// <summary>
        /// Measures time since UpdateLocation last began a server request; it is started in the
        /// constructor so the manual-update check works before any real update.
        /// </summary>
        Stopwatch elapsedSinceServerUpdate = new Stopwatch();

        IBuddyTrackGroupServiceClient groupServiceClient;
        IBuddyTrackRiderServiceClient buddyServiceClient;
        ILocationService locationService;
        UserRepository userRepository;

        /// <summary>
        /// Latest server reply, holding the rider's own data plus NearbyRiders; it is replaced by
        /// each non-null reply and moved in place by extrapolation.
        /// </summary>
        BuddyTrackRiderDto lastRiderDtoResponse = new BuddyTrackRiderDto();
        bool groupRideActive = false;
        /// <summary>
        /// The pending UpdateLocation task, used to let only one server update run at a time.
        /// </summary>
        Task handleUpdateLocation;
        bool joinedHighlander = false;

	    public BuddyTrackServiceBase(UserRepository userRepository, ILocationService locationService,
	        IBuddyTrackRiderServiceClient buddyServiceClient, IBuddyTrackGroupServiceClient groupServiceClient) {
	        this.userRepository = userRepository;
	        this.locationService = locationService;
	        this.groupServiceClient = groupServiceClient;
	        this.buddyServiceClient = buddyServiceClient;
	        elapsedSinceServerUpdate.Start ();
	    }

	    public bool GroupRideActive { get { return groupRideActive; } }

	    public async Task StartGroupRideTracking() {
	        // A second call while active returns at once, so timers and subscriptions are not
	        // doubled.
	        if (groupRideActive) {
	            return;
	        }

	        groupRideActive = true;
            this.Subscribe<LocationUpdateMessage>(msg => {
                // A new update starts only when none is pending; messages that arrive while a
                // request is running are dropped, not queued.
                if (handleUpdateLocation == null || handleUpdateLocation.Status == TaskStatus.RanToCompletion || handleUpdateLocation.Status == TaskStatus.Faulted || handleUpdateLocation.Status == TaskStatus.Canceled) {
                    handleUpdateLocation = UpdateLocation(msg);
                    handleUpdateLocation.LogFaulted("Unable to update buddy locations on server", this);
                }
            });

			// First fires after 1000 ms, then every 2000 ms, but publishes only when more than
			// 4000 ms have passed since the last server request began.
			pulseServerUpdates = new Timer (a => {
				if (elapsedSinceServerUpdate.ElapsedMilliseconds > 4000) {
					UpdateLocationManually ();
				}
			}, null, ExtrapolationInterval, UpdateInterval);

			// Ticks every 1000 ms but extrapolates only once MapOperations has been assigned.
			updateBuddiesTimer = new Timer (a => {
				if (MapOperations != null) {
					ExtrapolateBuddyLocations ();
				}
			}, null, ExtrapolationInterval, ExtrapolationInterval);

            await Task.Delay (0);
        }

        public void StopGroupRideTracking() {
	        groupRideActive = false;
            this.Unsubscribe<LocationUpdateMessage>();

            if (updateBuddiesTimer != null)
            {
                updateBuddiesTimer.Dispose();
                updateBuddiesTimer = null;
            }

            if (pulseServerUpdates != null)
            {
                pulseServerUpdates.Dispose();
                pulseServerUpdates = null;
            }
        }

		public IMapOperations MapOperations {
			get { return mapOperations; }
			set { mapOperations = value; }
		}
		
		/// <summary>
		/// Dead-reckons a rider: the distance is the km/h speed times the hours since the last
		/// extrapolation, or since the server timestamp if there has been none. For example, at 36
		/// km/h for one second, 36 × (1/3600) = 0.01 km, about 10 m along the heading.
		/// </summary>
		static void AdvancePredictedPosition(BuddyTrackRiderDto rider) {
		    if (!rider.LocationTimestamp.HasValue) {
		        return;
		    }
		    
		    var current = DateTime.UtcNow;
		    var location = new Position(rider.Location.Latitude, rider.Location.Longitude);
            var sinceExtrapolationStarted = (rider.LastExtrapolationTimestamp ?? rider.LocationTimestamp).Value;
            var elapsedTime = (current - sinceExtrapolationStarted).TotalHours;
		    var distance = rider.Speed.Value * elapsedTime;
		    var update = location.Destination(Distance.InKilometers(distance), rider.Heading.Value);
		    rider.Location = new GeoCoordinate(update);
            // Recording this time makes the next call add only the distance for the new interval,
            // not the whole span since the fix.
            rider.LastExtrapolationTimestamp = current;
		}

        void UpdateLocationManually() {
			// Falls back to 0,0 when there is no valid location, so a request still reaches the
			// server.
			var currentPosition = new GeoCoordinate(0, 0);
			if (locationService.HasValidCurrentLocation ()) {
				currentPosition = locationService.GetCurrentLocation ();
			} else {
				this.Log ().Debug ("Using 0,0,for manual location update");
			}

			var manualUpdate = new LocationUpdateMessage(LocationSensor.Manual, DateTime.UtcNow, Distance.InMeters(0)) {
				Position = new Position(currentPosition.Latitude, currentPosition.Longitude)
			};
            // Reuses the speed and heading the server last returned; without them it reports the
            // rider as standing still.
            if (lastRiderDtoResponse != null
                && lastRiderDtoResponse.Speed.HasValue
                && lastRiderDtoResponse.Heading.HasValue)
            {
                manualUpdate.Speed = Speed.InKilometersPerHour((float)lastRiderDtoResponse.Speed.Value);
                manualUpdate.Heading = Angle.InDegrees((float)lastRiderDtoResponse.Heading.Value);
            }
            else
            {
                manualUpdate.Speed = Speed.InKilometersPerHour(0);
                manualUpdate.Heading = Angle.InDegrees(0);
            }
			
		    // Published as the same message type that StartGroupRideTracking subscribes to.
		    this.Publish(manualUpdate);
		}

		void ExtrapolateBuddyLocations() {
		    lock (lastRiderDtoResponse) {
		        foreach (var rider in lastRiderDtoResponse.NearbyRiders) {
                    // Extrapolating locations beyond a pause causes wild behavior
		            if (!rider.LocationTimestamp.HasValue || rider.LikelyDisconnected) {
		                continue;
		            }

		            AdvancePredictedPosition(rider);
		        }

		        // The rider's own entry is advanced too, so it moves along with the others.
		        AdvancePredictedPosition(lastRiderDtoResponse);
		    }

            // Published on every tick, even when no rider was moved.
            this.Publish(new BuddyTrackUpdateMessage(lastRiderDtoResponse));
		}

	    async Task UpdateLocation (LocationUpdateMessage update) {
	        var user = await userRepository.Get();
	        if (user == null) {
	            return;
	        }
                
	        var request = new BuddyTrackRiderDto {
	            Location = new GeoCoordinate(update.Position.Latitude, update.Position.Longitude),
	            LocationTimestamp = DateTime.UtcNow,
                Name = user.Profile?.Name ?? user.Username,
                Heading = update.Heading?.Degrees,
                Speed =  update.Speed?.KilometersPerHour
	        };

            // Restarted before the request rather than after, so a slow or failing request still
            // delays the next manual update.
            elapsedSinceServerUpdate.Restart();
            var response = await buddyServiceClient.Put(request);
            // A null reply keeps the previous one, so extrapolation goes on from the older data.
            if (response == null) {
                return;
            }

	        lastRiderDtoResponse = response;

            // Join Highlander 
            if (!joinedHighlander) {
                await JoinHighlander();
            }
        }

        async Task JoinHighlander() {
	        // Set before either call, so a failure below is not retried on later updates.
	        joinedHighlander = true;
            var highlanderGroup = new BuddyTrackGroupDto {
                RiderGroupId = Guid.Parse("AC31E65C-017E-4237-ABB8-1CFBA12EC5B7"),
                IsPrivate = false,
                Name = "Highlander",
                Password = "shouldn't need this since not private"
            };

            // First try to create it
            try {
                // An HttpRequestException whose message contains 409 (HTTP Conflict) is ignored
                // and the join still runs; any other exception reaches the task's fault logging.
                await groupServiceClient.Post(highlanderGroup);
            }
            catch (System.Net.Http.HttpRequestException x) {
                if (!x.Message.Contains ("409"))
                    throw; 
            }

            // Now join
            try {
                // Here an exception of any type whose message contains 409 is ignored, not only
                // HttpRequestException.
                await groupServiceClient.Join(highlanderGroup.RiderGroupId);
            }
            catch (Exception x) {
                if (!x.Message.Contains("409"))
                    throw;
            }
        }
    }
}
