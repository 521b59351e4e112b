/*
 * Pairs garage vehicles with group-ride tracker statuses as tuples in Models and turns each tuple
 * into map features: a pin, an optional location-alert polyline and an optional leader line.
 * Initialize loads the garage vehicles and device profiles, enables selection on the root overlay,
 * fills Models and then subscribes to event hub messages and service events. Each handler rebuilds
 * Models through UpdateVehicles, UpdateRiders or UpdateVehicleModel, all of which end in
 * UpdateModels, which matches vehicles to nearby riders by VIN. ShowDrawer and LocateMyEntity
 * decide which drawer or camera move fits a tuple, gated by the shared zoomToVehicleEnabled flag.
 * CleanUp releases the event hub subscriptions through their stored tokens.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Map.Mapbox;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.GroupRide;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.GroupRide;
using DalleVik.Portable.Storage;
using RoleService.Contracts;
using Splat;

namespace DalleVik.Portable.PageModels
{
    /// <summary>
    /// Each entity is a tuple whose Item1 is a garage vehicle or null and whose Item2 is a
    /// group-ride status or null; at least one of the two is set in every tuple UpdateModels
    /// builds.
    /// </summary>
    public class VehicleMapPlugin : SelectableMapPlugin<Vehicle, GroupRideStatus>, IMapPluginWithNavigation, IMapMenuItemPlugin, IEnableLogger
    {
        /// <summary>
        /// Passed to EnableSelection in Initialize as the overlay name that selection works on.
        /// </summary>
        public const string RootLayerName = "groupRide";

        /// <summary>
        /// These three keys are written as "true" string attributes on a point feature to tag its
        /// layer group; EntityToFeatures sets at most one of them per pin.
        /// </summary>
        private const string ConnectedGroupRide = "connectedGroupride";
        private const string GroupRide = "groupride";
        private const string Connected = "connected";
        /// <summary>
        /// Zoom band for locating a vehicle: LocateMyEntity keeps the current zoom when it lies
        /// between 12 and 15 and otherwise resets it to 15, so a zoom of 13 stays 13 while 17 or 10
        /// becomes 15.
        /// </summary>
        private const float ConnectedVehicleMaxZoom = 15;
        private const float ConnectedVehicleMinZoom = 12;
        private readonly IFeatureService featureService;
        private readonly IGarageService garageService;
        private readonly IGroupRideService groupRideService;
        private ICommand navigationCommand;
        private readonly IRolesService rolesService;
        private readonly IRideTypeService rideTypeService;
        private readonly INavigationService navigationService;
        private readonly IRideRecordingStateService rideRecordingStateService;
        private readonly IGroupRideDeviceService groupRideDeviceService;
        /// <summary>
        /// Latest tracker from TrackerUpdateMessage; its NearbyRiders supply the rider half of
        /// Models in UpdateRiders, and it is replaced by an empty status when tracking turns off.
        /// </summary>
        private GroupRideStatus groupRideTracker;
        /// <summary>
        /// Set by FollowingChangedMessage; EntityToFeatures draws a leader line only for the rider
        /// whose GuidKey equals its LeaderId.
        /// </summary>
        private GroupRideLeaderStatus groupRideLeader;
        /// <summary>
        /// Used by EntityToFeatures on the ORV SKU to find a profile color by matching a device id
        /// to the vehicle VIN; null is tolerated through the null-conditional lookup.
        /// </summary>
        private List<GroupRideDeviceWithProfile> currentDeviceProfiles = new List<GroupRideDeviceWithProfile>();

        //member tokens
        private object groupRideTrackerUpdateMessageToken;
        private object groupRideFollowingChangedMessageToken;
        private object vehicleSyncMessageToken;
        private object vehicleDataUpdatedMessageToken;
        private object vehicleLocationUpdatedMessageToken;
        private object locateVehiclesMessageToken;
        private object vehicleSecuritySettingsUpdatedMessageToken;
        private object connectedVehicleActiveAlertsUpdatedMessageToken;
        /// <summary>
        /// Checked for null in SubscribeToMessages, so the authentication handler is registered
        /// only while this token is still null.
        /// </summary>
        private object authenticationStateChangedMessageToken;

        /// <summary>
        /// Treats two tuples as equal when their vehicles are equal, ignoring Item2, so
        /// Models.Update in UpdateVehicleModel can replace a vehicle's tuple while that tuple
        /// carries a rider status.
        /// </summary>
        private DelegateEqualityComparer<Tuple<Vehicle, GroupRideStatus>> tupleVehicleComparer;

        /// <summary>
        /// Set to true by an explicit locate or select and cleared by panning or rotating;
        /// LocateMyEntity moves the camera to a vehicle coordinate only while it is true.
        /// </summary>
        private bool zoomToVehicleEnabled;

        public VehicleMapPlugin(IFeatureService featureService, IGarageService garageService,
            IGroupRideService groupRideService, IEventHub eventHub, Func<IRepository<Vehicle>> item1RepositoryGetter,
            Func<IRepository<GroupRideStatus>> item2RepositoryGetter, IRidePlanningService ridePlanningService, IRolesService rolesService,
            IRideTypeService rideTypeService, INavigationService navigationService, IRideRecordingStateService rideRecordingStateService,
            IThreadInvocationHelper threadHelper, IGroupRideDeviceService groupRideDeviceService) : base(eventHub,
            item1RepositoryGetter, item2RepositoryGetter, ridePlanningService,threadHelper)
        {
            this.featureService = featureService;
            this.garageService = garageService;
            this.groupRideService = groupRideService;
            this.rolesService = rolesService;
            this.rideTypeService = rideTypeService;
            this.navigationService = navigationService;
            this.rideRecordingStateService = rideRecordingStateService;
            this.groupRideDeviceService = groupRideDeviceService;
            // Null tuples pass null into the model comparer through the null-conditional access
            // instead of throwing here.
            tupleVehicleComparer = new DelegateEqualityComparer<Tuple<Vehicle, GroupRideStatus>> ((x, y) => ModelBaseEqualityComparer.Default.Equals(x?.Item1, y?.Item1), obj=> ModelBaseEqualityComparer.Default.GetHashCode(obj?.Item1));
            Models = new ObservableCollectionEx<Tuple<Vehicle, GroupRideStatus>>();

            // The toggle label follows the service's Enabled property only when the service raises
            // property changes; otherwise it is set once in Initialize.
            if (groupRideService is INotifyPropertyChanged notifyPropertyChanged)
            {
                notifyPropertyChanged.PropertyChanged += GroupRideService_PropertyChanged;
            }
        }

        /// <summary>
        /// Order matters: selection is enabled on Models before the collection is filled, and
        /// messages are subscribed last, so updates published before Initialize finishes are not
        /// handled.
        /// </summary>
        public override async Task Initialize(MapViewModel map)
        {
            await base.Initialize(map);
            UpdateGroupRideToggleLabel(groupRideService.Enabled);
            await EnableSelection (Models, RootLayerName);

            var vehicles = garageService.GarageMembers.OfType<Vehicle>();
            // The cast with as gives null when the service returns something other than a List,
            // leaving no profiles and so the default blue color on ORV pins.
            var groupRideDeviceProfiles = await groupRideDeviceService.GetDevicesWithProfileAsync(false) as List<GroupRideDeviceWithProfile>;
            CurrentDeviceProfiles = groupRideDeviceProfiles;
            // Every garage vehicle starts with a null status; rider statuses arrive later through
            // TrackerUpdateMessage.
            Models.Set(vehicles.Select(v => new Tuple<Vehicle, GroupRideStatus>(v, null)).ToList());

            SelectableOverlay.IsVisible = true;
            SubscribeToMessages();
        }

        /// <summary>
        /// Accepts a tuple directly, or a Guid, Vehicle or GroupRideStatus that is resolved to a
        /// tuple by its Guid string; any other parameter or an unknown Guid opens no drawer.
        /// </summary>
        public override Task ShowDrawer(object parameter)
        {
            Tuple<Vehicle, GroupRideStatus> tupleEntity = null;

            if (parameter is Tuple<Vehicle, GroupRideStatus> tupleVehicle)
            {
                tupleEntity = tupleVehicle;
            }
            else if (parameter is Guid vehicleGuid)
            {
                tupleEntity = GetEntity(vehicleGuid.ToString());
            }
            else if (parameter is Vehicle vehicle)
            {
                tupleEntity = GetEntity(vehicle.Guid.ToString());
            }
            else if (parameter is GroupRideStatus rider)
            {
                tupleEntity = GetEntity(rider.Guid.ToString());
            }

            if (tupleEntity == null)
            {
                return Task.CompletedTask;
            }

            var isVehicleConnected = IsVehicleConnected(tupleEntity.Item1, out _);
            var isTracker = tupleEntity.Item2 != null;

            // A connected vehicle that also has a tracker gets the full vehicle drawer with the
            // whole tuple, a tracker with a valid coordinate gets the tracker drawer, and a
            // connected vehicle alone gets the location drawer. A person rider has a null vehicle,
            // so IsVehicleConnected is false and, with a valid coordinate, the tracker drawer
            // opens.
            if (isVehicleConnected && isTracker)
            {
                ShowDrawer<VehicleDrawerViewModel>(tupleEntity);
            }
            else if (isTracker && tupleEntity.Item2.GeoCoordinate.IsValid())
            {
                ShowDrawer<TrackerDrawerViewModel>(tupleEntity.Item2);
            }
            else if (isVehicleConnected)
            {
                ShowDrawer<VehicleLocationDrawerViewModel>(tupleEntity.Item1);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// With a vehicle, the camera moves only when the vehicle is in a live connected recording
        /// with the same VIN or has a last recorded location; otherwise nothing happens. Without a
        /// vehicle, the view fits all vehicles that have location data.
        /// </summary>
        public async Task LocateVehicles(Vehicle vehicle = null)
        {
            if (vehicle != null)
            {
                if (rideRecordingStateService.CurrentRides.Any(r => (r as ConnectedRideRecording)?.Vin == vehicle.Vin) || vehicle?.GetLastRecordedLocationIfExists() != null)
                {
                    zoomToVehicleEnabled = true;
                    // The status is left null so LocateMyEntity takes the vehicle-coordinate path
                    // rather than the tracker path.
                    LocateMyEntity(new Tuple<Vehicle, GroupRideStatus>(vehicle, null));
                }
            }
            else
            {
                // Zoom and Center on all vehicles
                await CenterAndZoomToVehicles();
            }
        }

        public void SelectVehicle(Vehicle vehicle)
        {
            var tupleVehicle = new Tuple<Vehicle, GroupRideStatus>(vehicle, null);
            // The flag is set before LocateMyEntity because that method only moves the camera to a
            // vehicle while it is true.
            zoomToVehicleEnabled = true;
            LocateMyEntity(tupleVehicle);
            SelectEntity(tupleVehicle);
        }

        public override void CleanUp()
        {
            // Only tokens that were set by a subscription are released; the garage and role
            // service events hooked in SubscribeToMessages are handled separately from these
            // tokens.
            if (groupRideTrackerUpdateMessageToken != null)
            {
                EventHub.Unsubscribe<TrackerUpdateMessage>(groupRideTrackerUpdateMessageToken);
            }

            if (groupRideFollowingChangedMessageToken != null)
            {
                EventHub.Unsubscribe<FollowingChangedMessage>(groupRideFollowingChangedMessageToken);
            }

            if (vehicleSyncMessageToken != null)
            {
                EventHub.Unsubscribe<IndividualSyncStatusMessage>(vehicleSyncMessageToken);
            }

            if (vehicleDataUpdatedMessageToken != null)
            {
                EventHub.Unsubscribe<VehicleDataUpdatedMessage>(vehicleDataUpdatedMessageToken);
            }

            if (vehicleLocationUpdatedMessageToken != null)
            {
                EventHub.Unsubscribe<VehicleLocationUpdatedMessage>(vehicleLocationUpdatedMessageToken);
            }

            if (vehicleSecuritySettingsUpdatedMessageToken != null)
            {
                EventHub.Unsubscribe<VehicleSecuritySettingsUpdatedMessage>(vehicleSecuritySettingsUpdatedMessageToken);
            }

            if (connectedVehicleActiveAlertsUpdatedMessageToken != null)
            {
                EventHub.Unsubscribe<ConnectedVehicleActiveAlertsUpdatedMessage>(connectedVehicleActiveAlertsUpdatedMessageToken);
            }

            if (locateVehiclesMessageToken != null)
            {
                EventHub.Unsubscribe<LocateVehiclesMessage>(locateVehiclesMessageToken);
            }

            if (authenticationStateChangedMessageToken != null)
            {
                EventHub.Unsubscribe<AuthenticationStateChangedMessage>(authenticationStateChangedMessageToken);
            }

        }

        /// <summary>
        /// Replaced wholesale through Set by UpdateModels and Initialize, edited in place by Update
        /// in UpdateVehicleModel, and emptied when the user is no longer authenticated.
        /// </summary>
        public ObservableCollectionEx<Tuple<Vehicle, GroupRideStatus>> Models { get; }

        public string LabelValue
        {
            get => labelValue;
            set
            {
                // An ordinal comparison skips the change notification when the text is the same.
                if (string.Equals(labelValue, value, StringComparison.Ordinal))
                {
                    return;
                }

                labelValue = value;
                RaisePropertyChanged();
            }
        }

        private string labelValue;

        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        public ICommand NavigationCommand => navigationCommand ?? (navigationCommand = new CommandEx(NavigateToGroupRideTab));


        public string MenuItemID => "btnGroupRideNavigation";

        public string MenuItemDescription => StringResources.GroupRideText;

        public string MenuItemIcon => "TabBarGroup.png";

        public bool IsMenuItemWithNavigation => true;
        public int GroupSection => 3;
        /// <summary>
        /// A user pan or rotate turns off automatic zooming, so later vehicle updates do not pull
        /// the camera away from the user's view.
        /// </summary>
        public override void MapPanned()
        {
            zoomToVehicleEnabled = false;
        }

        public override void MapRotated()
        {
            zoomToVehicleEnabled = false;
        }

        /// <summary>
        /// A null entity publishes nothing; a selected entity re-enables zooming and is announced
        /// to other listeners through the event hub.
        /// </summary>
        protected override void OnMyEntitySelected(Tuple<Vehicle, GroupRideStatus> entity)
        {
            if (entity != null)
            {
                zoomToVehicleEnabled = true;
                EventHub.Publish(new ModelUpdatedMessage<Tuple<Vehicle, GroupRideStatus>>(entity));
            }
        }


        /// <summary>
        /// Builds the features for one tuple in this order: an optional location-alert polyline,
        /// the pin, then an optional leader line. An empty result means the entity is not drawn.
        /// </summary>
        protected override Task<IEnumerable<MapFeature>> EntityToFeatures(Tuple<Vehicle, GroupRideStatus> entity)
        {
            List<MapFeature> mapFeatures = new List<MapFeature>();
            bool IsRidingModeOn = false;
            if (entity == null)
            {
                return Task.FromResult(mapFeatures.AsEnumerable());
            }

            var vehicle = entity.Item1;
            var groupRideStatus= entity.Item2;
            // A vehicle whose logical SKU differs from the app's SKU is hidden; a null vehicle,
            // which is a person rider, passes this check.
            if(vehicle != null && vehicle.GetLogicalAppSku() != AppConfig.AppSku)
            {
                return Task.FromResult(mapFeatures.AsEnumerable());
            }

            var isVehicleConnected = IsVehicleConnected(vehicle, out var vehicleType);

            // Riding mode needs a status that is not inactive, so a tuple with a null Item2 is
            // never in riding mode.
            if (groupRideStatus != null && !groupRideStatus.IsInactive)
            {
                IsRidingModeOn = true;
            }

            var showConnectedRider = isVehicleConnected && IsRidingModeOn;

            // The grouping is (not riding and not connected) or location services disabled, so a
            // vehicle with location services disabled is hidden even while it is riding.
            if (!IsRidingModeOn && !isVehicleConnected  || (vehicle?.PrivacySettings?.LocationServicesDisabled == true))
            {
                return Task.FromResult(mapFeatures.AsEnumerable());
            }

            string layerName;
            // A connected vehicle that is riding, or a riding tracker on a vehicle, goes to the
            // connected group-ride layer, a riding person goes to the plain group-ride layer, and
            // a connected vehicle that is not riding goes to the connected layer. A live recording
            // below can still switch the layer to the connected group-ride layer.
            if (showConnectedRider)
            {
                layerName = ConnectedGroupRide;
            }
            else if (IsRidingModeOn)
            {
                if (groupRideStatus.DeviceType == DeviceType.Vehicle)
                {
                    layerName = ConnectedGroupRide;
                }
                else
                {
                    layerName = GroupRide;
                }
            }
            else if (isVehicleConnected)
            {
                layerName = Connected;
            }
            else
            {
                layerName = String.Empty;
            }

            var attributeName = GetEntityId(entity);
            var attributeValue = IsRidingModeOn ? "a" : null;
            var mapFeature = new PointFeature(attributeName, attributeValue);

            // set the coordinates (note: these are different for vehicle, group ride tracker, and group rider vehicle)

            if (vehicle != null)
            {
                // The tracker coordinate wins while riding; otherwise a live recording's last
                // position is used, and failing that the vehicle's last recorded location.
                if(IsRidingModeOn && groupRideStatus != null)
                {
                    //if the groupRideTracker is available use tracked vehicle coordinates
                    mapFeature.Coordinate = groupRideStatus.GeoCoordinate;
                }
                else
                {
                    //tupleEntity vehicle seems to have a recording going around it.  Lets look for it.
                    if (rideRecordingStateService.CurrentRides.FirstOrDefault(r => (r as ConnectedRideRecording)?.Vin == vehicle.Vin) is ConnectedRideRecording connectedRideRecording)
                    {
                        // Riding mode is off in this branch, so the profileColor, moving and
                        // bearing keys added here are never added again by the riding block
                        // further down.
                        layerName = ConnectedGroupRide;
                        mapFeature.Coordinate = connectedRideRecording.PositionDetails.Last();
                        if (connectedRideRecording.Color != null)
                        {
                            mapFeature.StringAttributes.Add("profileColor", connectedRideRecording.Color.ToString());
                        }

                        if (connectedRideRecording.IsMoving)
                        {
                            // The moving flag and the bearing are written only when the recording
                            // is moving and has a heading.
                            if (connectedRideRecording.Heading != null)
                            {
                                mapFeature.StringAttributes.Add("moving", connectedRideRecording.IsMoving.ToString());
                                mapFeature.NumberAttributes.Add("bearing", connectedRideRecording.Heading.Value);
                            }
                        }

                    }
                    else
                    {
                        // Starts as blue; on the ORV SKU the color of the device profile whose id
                        // equals the VIN replaces it, and other SKUs get no profileColor attribute
                        // here.
                        var profileColorToSet = EntityColor.Blue.ToString();
                        if (AppConfig.AppSku == AppSku.ORV)
                        {
                            var profileTag = currentDeviceProfiles?.FirstOrDefault(c => c.Device.DeviceId== vehicle.Vin);
                            if (profileTag != null)
                            {
                                if (profileTag.Profile?.Color != null)
                                {
                                    profileColorToSet = profileTag.Profile.Color.ToString();
                                }
                            }

                            mapFeature.StringAttributes.Add("profileColor", profileColorToSet);
                        }

                        //otherwise use last recorded location of the connected vehicle
                        mapFeature.Coordinate = vehicle.ConnectedVehicleData?.LastRecordedLocation;
                    }
                }
            }
            else if (IsRidingModeOn) // if this is a TupleEntityother ride mate
            {
                mapFeature.Coordinate = groupRideStatus?.GeoCoordinate;
            }

            // A pin with no coordinate returns with no features at all, including no
            // location-alert polyline, because that polyline is only built further down.
            if (mapFeature?.Coordinate == null )
            {
                return Task.FromResult(mapFeatures.AsEnumerable());
            }

            if (!string.IsNullOrEmpty(layerName))
            {
                //set the layer name - use the attributeName as the key
                mapFeature.StringAttributes[layerName] = "true";
            }

            // Reaching the else branch means the vehicle is not connected, so the earlier
            // visibility check guarantees riding mode and a non-null groupRideStatus.
            if (isVehicleConnected)
            {
                //only applies to vehicles
                mapFeature.StringAttributes["type"] = vehicleType;
            }
            //if this is for a "groupRide" but the item is the vehicle (ride tracker is on a vehicle)
            else if (groupRideStatus.DeviceType == DeviceType.Vehicle)
            {
                mapFeature.StringAttributes["type"] = GetGroupRideVehicleMapBoxType(groupRideStatus.VehicleType);
            }

            // Create activeLocationAlert/locationAlertsEnabled/locationAlertsDisabled Feature
            if ((showConnectedRider || isVehicleConnected) && featureService.IsLocationAlertsEnabled())
            {
                // Only show the location alert settings for a vehicle
                if (vehicle?.ConnectedVehicleData?.Locations != null && vehicle.ConnectedVehicleData.Locations.Any())
                {
                    if (vehicle?.ConnectedVehicleData?.SecuritySettings?.IsLocationAlertsEnabled == true && vehicle.ConnectedVehicleData?.SecuritySettings?.HasPendingSettingChange != true)
                    {
                        var polylineFeature = new PolylineFeature(attributeName);
                        polylineFeature.StringAttributes.Add("locationAlertsEnabled", "true");
                        mapFeature.StringAttributes.Add("locationAlertsEnabled", "true");

                        // Sorted by priority ascending and then newest first, and kept only for
                        // bump and geofence alerts. For example, with a priority 1 alert from
                        // yesterday and a priority 2 alert from today, the priority 1 alert is
                        // chosen.
                        var locAlert = vehicle?.ConnectedVehicleData?.ActiveAlerts
                            ?.OrderBy(a => a.Priority)
                            .ThenByDescending(a => a.EventDate)
                            .Where(a => a.NotificationType.IsEqualTo(NotificationTypeEnum.BumpAlert,
                                            StringComparison.InvariantCultureIgnoreCase) ||
                                        a.NotificationType.IsEqualTo(NotificationTypeEnum.GeofenceBreach,
                                            StringComparison.InvariantCultureIgnoreCase)).ToList();
                        if (locAlert != null && locAlert.Any())
                        {
                            polylineFeature.StringAttributes.Add("activeLocationAlert", "true");
                            mapFeature.StringAttributes.Add("activeLocationAlert", "true");
                            // The first alert's locations are ordered newest first, so the pin
                            // moves to the newest alert location and the polyline begins there.
                            var locations = (locAlert.First().Locations?.OrderByDescending(a => a.Time).ToList());
                            if (locations != null && locations.Any())
                            {
                                polylineFeature.Coordinates = new ObservableCollectionEx<ILatLon>(locations);
                                mapFeature.Coordinate = locations.First();
                            }
                        }

                        mapFeatures.Add(polylineFeature);
                    }
                }
            }

            // Falls back to blue when there is no status or the status has no color.
            var color = entity?.Item2?.Color != null ? entity.Item2.Color : EntityColor.Blue;

            if(IsRidingModeOn)
            {
                //just add these for the connected vehicle layer
                var isMoving = false;
                if (entity != null)
                {
                    isMoving = !entity.Item2.IsInactive;
                }
                var profileColor = color.ToString(); //the name provided to MapBox for the color of the pin, hopefully just from our enum
                // A bearing is added only while the rider is active and moving at 1 m/s or faster,
                // so at 0.5 m/s the pin carries no bearing.
                if (isMoving)
                {
                    if (entity.Item2.Speed.MetersPerSecond >= 1)
                    {
                        mapFeature.NumberAttributes.Add("bearing", (double)entity.Item2.Heading.Degrees);
                    }
                }

                mapFeature.StringAttributes.Add("name", entity.Item2.GetInitials());
                mapFeature.StringAttributes.Add("profileColor", profileColor);
                mapFeature.StringAttributes.Add("moving", isMoving.ToString());
                if (entity != null && entity.Item2.IsInHelpAlert)
                {
                    mapFeature.StringAttributes.Add("helpAlert", "helpAlert");
                }
            }

            mapFeatures.Add(mapFeature);

            // Tuples that are not riding stop here, since a leader line needs a rider status.
            if (!IsRidingModeOn)
            {
                return Task.FromResult(mapFeatures.AsEnumerable());
            }

            if (groupRideLeader != null && groupRideLeader.HasValidLeader)
            {
                // The leader line goes only on the pin of the rider being followed, and only while
                // the following data reports a valid leader.
                if (groupRideLeader.LeaderId == entity?.Item2.GuidKey)
                {
                    // The color's integer value is written as six lowercase hex digits, so a value
                    // of 255 becomes "#0000ff".
                    var color1Hex = ((int)color).ToString("X6").ToLower();
                    var polylineFeature = new PolylineFeature(attributeName, "b");
                    polylineFeature.Coordinates = new ObservableCollectionEx<ILatLon>(groupRideLeader.LeaderLine);
                    polylineFeature.StringAttributes.Add(
                        "profileColor",
                        "#" + color1Hex);
                    mapFeatures.Add(polylineFeature);
                }
            }

            return Task.FromResult(mapFeatures.AsEnumerable());
        }

        /// <summary>
        /// Only Vehicle models are handled; they are wrapped with a null status and passed to the
        /// tuple overload with zooming enabled, and other model types are ignored.
        /// </summary>
        protected override void OnEntitySelected(string overlayName, bool locateEntityOnMap, string entityGuid, ModelBase model)
        {
            if (model is Vehicle vehicle)
            {
                zoomToVehicleEnabled = true;
                OnEntitySelected(overlayName, locateEntityOnMap, entityGuid, new Tuple<Vehicle, GroupRideStatus>(vehicle, null));
            }
        }

        protected override void LocateMyEntity(Tuple<Vehicle, GroupRideStatus> entity)
        {
            // A tracker with a valid coordinate is centered at zoom 14 no matter what
            // zoomToVehicleEnabled says; every other tuple falls through to the vehicle path,
            // which respects that flag.
            if (entity.Item2 != null && entity.Item2.GeoCoordinate.IsValid())
            {
                Mapbox.KeyTargetCamera = CameraUpdate.LookAt(entity.Item2.GeoCoordinate, 14);
            }
            else
            {
                GeoCoordinate? vehicleCoordinate = null;

                //tupleEntity vehicle seems to have a recording going around it.  Lets look for it.
                if (rideRecordingStateService.CurrentRides.FirstOrDefault(r => (r as ConnectedRideRecording)?.Vin == entity.Item1?.Vin) is ConnectedRideRecording connectedRideRecording)
                {
                    // A live connected recording for the same VIN gives the position, taken from
                    // its last position detail.
                    PositionDetail ride = connectedRideRecording.PositionDetails.Last();
                    vehicleCoordinate = new GeoCoordinate(ride);
                }
                else //otherwise use last recorded loctin of connected vehicle
                {
                    // Unlike EntityToFeatures, this takes the first alert of any notification
                    // type, using the same priority and newest-first order.
                    var activeAlert = entity.Item1?.ConnectedVehicleData?.ActiveAlerts
                        //loctions are active alerts.  Order them by Priority asc and then event date descending then gind first
                        ?.OrderBy(a => a.Priority)
                        .ThenByDescending(a => a.EventDate).FirstOrDefault();

                    List<ConnectedVehicleLocation> list = activeAlert?.Locations
                        ?.OrderByDescending(a => a.Time)
                        .ToList();
                    IConnectedLocation connectedLocation = null;
                    if (list != null && list.Any())
                    {
                        connectedLocation = list.First();
                    }
                    else
                    {
                        // With no alert locations, the vehicle's last recorded location is used
                        // instead.
                        connectedLocation = entity.Item1?.GetLastRecordedLocationIfExists();
                    }

                    if (connectedLocation != null && connectedLocation.IsValid())
                    {
                        vehicleCoordinate = new GeoCoordinate(connectedLocation);
                    }

                    // Rebuilds Models from the garage so the tuple reflects the latest vehicle
                    // data before the camera moves.
                    UpdateVehicleModel(entity.Item1);
                }

                if (zoomToVehicleEnabled && vehicleCoordinate.HasValue && vehicleCoordinate.IsValid())
                {
                    var currentZoom = Mapbox.CurrentCamera.Zoom;
                    // Keeps the user's zoom inside the band and otherwise uses the maximum zoom.
                    if (currentZoom > ConnectedVehicleMaxZoom || currentZoom < ConnectedVehicleMinZoom)
                    {
                        currentZoom = ConnectedVehicleMaxZoom;
                    }

                    Mapbox.FineTargetCamera = new CameraUpdate
                    {
                        Center = vehicleCoordinate,
                        Tilt = 0,
                        AnimationTime = 500,
                        Zoom = currentZoom
                    };
                }
            }
        }

        /// <summary>
        /// Keeps the vehicles already in Models and replaces the rider half with the tracker's
        /// current nearby riders; after tracking turns off, the empty tracker removes every rider
        /// tuple.
        /// </summary>
        private void UpdateRiders()
        {
            if (Mapbox == null)
            {
                return;
            }

            // These vehicles include the ones already paired with riders, so UpdateModels can pair
            // them again.
            var vehicles = Models?.Where(x => x?.Item1 != null)?.Select(x => x.Item1)?.ToList() ?? new List<Vehicle>();
            var nearbyRiders = new List<GroupRideStatus>();
            if (groupRideTracker?.NearbyRiders != null && groupRideTracker.NearbyRiders.Any())
            {
                nearbyRiders.AddRange(groupRideTracker.NearbyRiders);
            }

            UpdateModels(vehicles, nearbyRiders);
        }

        /// <summary>
        /// Takes a new vehicle list and keeps the rider statuses that are already in Models.
        /// </summary>
        private void UpdateVehicles(List<Vehicle> vehicles)
        {
            if (Mapbox == null)
            {
                return;
            }

            var nearbyRiders = Models?.Where(x => x?.Item2 != null)?.Select(x => x.Item2)?.ToList() ?? new List<GroupRideStatus>();

            UpdateModels(vehicles, nearbyRiders);
        }

        /// <summary>
        /// Merges the two lists. Vehicle riders are paired with the garage vehicle whose VIN equals
        /// their device id, person riders get a null vehicle, and leftover vehicles get a null
        /// status. With vehicles A and B, a vehicle rider whose id is A's VIN and a person P, the
        /// result is (A, rider), (null, P), (B, null).
        /// </summary>
        private void UpdateModels(List<Vehicle> vehicles, List<GroupRideStatus> nearbyRiders)
        {
            // Does nothing until the map is available, so updates that come in before then are
            // dropped.
            if (Mapbox == null)
            {
                return;
            }

            var vehicleRiders = nearbyRiders.Where(x => x.DeviceType == DeviceType.Vehicle).ToList();
            // Except also removes repeated entries among the remaining person riders.
            var peopleRiders = nearbyRiders.Except(vehicleRiders).ToList();

            // Create model from nearby rider vehicles
            var models = new List<Tuple<Vehicle, GroupRideStatus>>();
            foreach (var nearbyVehicleRider in vehicleRiders)
            {
                var vehicle = vehicles.FirstOrDefault(v => v.Vin == nearbyVehicleRider.DeviceId);
                // A vehicle rider whose VIN matches no garage vehicle is still added, with a null
                // vehicle.
                models.Add(new Tuple<Vehicle, GroupRideStatus>(vehicle, nearbyVehicleRider));
                if (vehicle != null)
                {
                    // Only remove the vehicle if the vehicle passed into the model is not null
                    vehicles.Remove(vehicle);
                }
            }

            // Create model from nearby rider people
            foreach (var peopleRider in peopleRiders)
            {
                models.Add(new Tuple<Vehicle, GroupRideStatus>(null, peopleRider));
            }

            // Create model from connected vehicle, but not nearby rider vehicle
            foreach (var vehicle in vehicles)
            {
                models.Add(new Tuple<Vehicle, GroupRideStatus>(vehicle, null));
            }

            // Update and re-draw
            Models.Set(models);
            

        }

        /// <summary>
        /// The map type comes from the class code, then the brand, then the SKU. Connected means a
        /// last recorded location exists and some map type was found, and a null vehicle is never
        /// connected.
        /// </summary>
        private bool IsVehicleConnected(Vehicle vehicle, out string vehicleType)
        {
            if (vehicle != null)
            {
                vehicleType = vehicle.ClassCode?.GetVehicleMapBoxType() ??
                              vehicle.Brand?.GetVehicleMapBoxType() ?? vehicle.AppSku.GetVehicleMapBoxType();
            }
            else
            {
                vehicleType = null;
            }

            return vehicle?.ConnectedVehicleData?.LastRecordedLocation != null && vehicleType != null;
        }

        /// <summary>
        /// This ignores zoomToVehicleEnabled. Two or more locations fit the camera to their bounds
        /// with no padding, one location is centered at the maximum zoom, and with none the camera
        /// stays where it is.
        /// </summary>
        private async Task CenterAndZoomToVehicles()
        {
            var locations = (await garageService.GetVehiclesWithLocationData()).Select(v =>
                    v.ConnectedVehicleData?.LastRecordedLocation)
                .Where(l => l != null).ToList();

            if (locations.Count() > 1)
            {
                var bounds = new Bounds(locations);
                Mapbox.KeyTargetCamera = CameraUpdate.FitBounds(bounds, 0, 0, 0, 0);
            }
            else if (locations.Count() == 1)
            {
                Mapbox.KeyTargetCamera = CameraUpdate.LookAt(locations.First(), ConnectedVehicleMaxZoom);
            }

            return;
        }

        private void NavigateToGroupRideTab()
        {
            // The current page is popped before the group-ride page is pushed.
            navigationService.GoBack();
            navigationService.NavigateTo<GroupRidePageModel>();
        }

        private void UpdateGroupRideToggleLabel(bool isGroupRideEnabled)
        {
            LabelValue = isGroupRideEnabled ? StringResources.OnText : StringResources.OffText;
        }

        private string GetGroupRideVehicleMapBoxType(string vehicleType)
        {
            // A string that fails to parse leaves the enum's default value, which goes through the
            // same switch; unlisted types fall back to the current ride type's map type.
            Enum.TryParse(vehicleType, true, out VehicleType riderVehicleType);
            switch (riderVehicleType)
            {
                case VehicleType.RZR:
                case VehicleType.GEN:
                case VehicleType.RGR:
                case VehicleType.SXS:
                    return "ORV";
                case VehicleType.IND:
                    return "Bike";
                case VehicleType.ATV:
                    return "ATV";
                case VehicleType.SLG:
                    return "Slingshot";
                case VehicleType.Snow:
                    return "SLED";
                default:
                    return rideTypeService.CurrentRideType.GetVehicleMapBoxType();
            }
        }

        #region Member Subscription
        private void SubscribeToMessages()
        {
            SubscribeToGroupRideMessages();
            SubscribeToVehicleUpdateMessages();
            rolesService.OnVehiclePolicyUpdated += RolesService_OnVehiclePolicyUpdated;
            garageService.OnGarageMembersChanged += GarageService_OnGarageMembersChanged;

            if (authenticationStateChangedMessageToken == null)
            {
                // Any state other than authenticated empties Models, which removes every pin.
                authenticationStateChangedMessageToken = EventHub.SubscribeOnUiThread<AuthenticationStateChangedMessage>(msg =>
                {
                    if (msg.NewAuthenticationState != AuthenticationState.Authenticated)
                    {
                        Models.Clear();
                    }
                });
            }
        }

        private void GarageService_OnGarageMembersChanged(object sender, IEnumerable<IGarageable> e)
        {
            // A null member list becomes an empty list, which removes every garage vehicle from
            // Models but keeps the rider statuses.
            var vehicles = e?.OfType<Vehicle>()?.ToList() ?? new List<Vehicle>();
            UpdateVehicles(vehicles);
        }

        private void RolesService_OnVehiclePolicyUpdated(object sender, VehiclePolicyContract e)
        {
            // Policy updates without a VIN are ignored.
            if (string.IsNullOrEmpty(e.Vin))
            {
                return;
            }

            RefreshVehicleByVin(e.Vin);
        }

        private void SubscribeToGroupRideMessages()
        {
            // A turned-off message replaces the tracker with an empty status so the riders
            // disappear, a new tracker reloads the device profiles before Models is rebuilt, and a
            // message with neither keeps the previous tracker.
            groupRideTrackerUpdateMessageToken = EventHub.SubscribeOnUiThread<TrackerUpdateMessage>(async message =>
            {
                // Only update tracker if it is not null or has just turned off and set a blank tracker
                if (message.HasJustTurnedOff)
                {
                    groupRideTracker = new GroupRideStatus();
                    UpdateRiders();
                }
                else if (message.Tracker != null)
                {
                    groupRideTracker = message.Tracker;
                    var groupRideDeviceProfiles = await groupRideDeviceService.GetDevicesWithProfileAsync(false) as List<GroupRideDeviceWithProfile>;
                    CurrentDeviceProfiles = groupRideDeviceProfiles;

                    UpdateRiders();

                }
            });
            groupRideFollowingChangedMessageToken = EventHub.SubscribeOnUiThread<FollowingChangedMessage>(message =>
            {
                // Only the field changes here; the leader line follows the next time features are
                // built for the leader.
                groupRideLeader = message.Following;
            });
        }

        private void SubscribeToVehicleUpdateMessages()
        {
            // Only successful syncs of the Vehicle model type rebuild Models from the garage.
            vehicleSyncMessageToken = EventHub
                .SubscribeOnUiThread<IndividualSyncStatusMessage>(msg =>
                {
                    // Return if sync is not succeeded or other model was synced
                    if(msg.MessageType != SyncStatusMessageType.Succeeded)
                    {
                        return;
                    }
                    if(msg.Model != typeof(Vehicle))
                    {
                        return;
                    }

                    var vehicles = garageService.GarageMembers.OfType<Vehicle>();
                    UpdateVehicles(vehicles.ToList());
                });

            // Data, location, security-setting and active-alert updates all go through
            // UpdateVehicleModel, so each one rebuilds Models from the garage.
            vehicleDataUpdatedMessageToken = EventHub.SubscribeOnUiThread<VehicleDataUpdatedMessage>(msg =>
            {
                UpdateVehicleModel(msg.Vehicle);
            });

            vehicleLocationUpdatedMessageToken = EventHub.SubscribeOnUiThread<VehicleLocationUpdatedMessage>(msg =>
            {
                UpdateVehicleModel(msg.Vehicle);
            });

            vehicleSecuritySettingsUpdatedMessageToken =
                EventHub.SubscribeOnUiThread<VehicleSecuritySettingsUpdatedMessage>(msg =>
                {
                    UpdateVehicleModel(msg.Vehicle);
                });

            connectedVehicleActiveAlertsUpdatedMessageToken =
                EventHub.SubscribeOnUiThread<ConnectedVehicleActiveAlertsUpdatedMessage>(msg =>
                {
                    UpdateVehicleModel(msg.Vehicle);
                });

            locateVehiclesMessageToken = EventHub.SubscribeOnUiThread<LocateVehiclesMessage>(async msg =>
            {
                await LocateVehicles(msg.Vehicle);
            });
        }
        #endregion Member Subscription

        #region UpdateVehicles
        /// <summary>
        /// Looks for the vehicle's tuple before rebuilding from the garage. If it was already
        /// present, that tuple is then replaced with the incoming vehicle, keeping the status it
        /// had before the rebuild; a vehicle not yet in Models is left to the rebuild.
        /// </summary>
        private void UpdateVehicleModel(Vehicle vehicle)
        {
            if (vehicle == null || Models == null)
            {
                return;
            }
                
            try
            {
                // Verify if the vehicle is already in the Models
                var matching = Models.FirstOrDefault(x => x.Item1 != null && x.Item1.Guid == vehicle.Guid);
                var vehicles= garageService.GarageMembers.OfType<Vehicle>();
                UpdateVehicles(vehicles.ToList());
                if (matching == null)
                {
                    // Return here since it will be added in UpdateVehicles
                    return;
                }

                // Update model in Models
                var updated = new Tuple<Vehicle, GroupRideStatus>(vehicle, matching.Item2);
                Models.Update(updated, tupleVehicleComparer);
            }
            catch(Exception e)
            {
                // Failures are logged as warnings rather than thrown, so a bad update does not
                // break the message handler.
                this.Log().Warn(e, $"Failed to update vehicle model for Guid='{vehicle.Guid}'.");
            }
        }

        /// <summary>
        /// As an async void method it returns to the event handler before the lookup finishes;
        /// errors from the lookup or the update are caught and dropped.
        /// </summary>
        private async void RefreshVehicleByVin(string vin)
        {
            if(string.IsNullOrEmpty(vin))
            {
                return;
            }

            try
            {
                var vehicle = await garageService.GetVehicleByVIN(vin);
                if(vehicle != null)
                {
                    UpdateVehicleModel(vehicle);
                }
            }
            catch
            { }
        }
        #endregion UpdateVehicles

        private void GroupRideService_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the Enabled property refreshes the On/Off label.
            if (e.PropertyName == "Enabled")
            {
                UpdateGroupRideToggleLabel(groupRideService.Enabled);
            }
        }

        List<GroupRideDeviceWithProfile> CurrentDeviceProfiles
        {
            get => currentDeviceProfiles;
            set
            {
                // List does not override Equals, so any new list instance replaces the old one and
                // raises a change, even when its contents are the same.
                if (Equals(CurrentDeviceProfiles, value))
                {
                    return;
                }

                currentDeviceProfiles = value;
                RaisePropertyChanged();
            }
        }
    }
}
