/*
 * Holds one planned ride while it is created or edited on the map, and applies the user's edits to
 * its ordered feature collection of track feature, stops, control points and route segments.
 * StartRidePlanningMode or StartEditRidePlanningMode sets InProgressPlannedRide, and many other
 * methods dereference it without a check until LeaveRidePlanningMode clears it. Each edit splices
 * segments between neighbouring anchor stops, first as straight two-point lines, which routing
 * results may then replace when the snapping settings allow; routing requests share one
 * cancellation token source. A control point move runs TurnOnControlPointMode, then
 * ShowStraightSegmentsOnMap previews, then AddControlPointToPlannedRide or
 * CancelControlPointAdjustment, with BeginEdit paired with ApplyEdit or CancelEdit on the ride.
 * After each change the ride is republished on the event hub and property-change notifications go
 * out for bound views.
 */
using Newtonsoft.Json.Linq;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Map;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.Models.V2;
using PlannedRide = DalleVik.Portable.Models.V2.PlannedRide;
using DalleVik.Portable.Models.V2.PlannedRides;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Services.V2;
using DalleVik.Portable.Storage;
using DalleVik.Portable.Synchronizer2;
using static DalleVik.Portable.TrailSystem;
using Splat;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace DalleVik.Portable.Services
{
    /// <summary>
    /// Implements the planning interface and raises PropertyChanged so views can bind to its state;
    /// logging uses Splat's Log() extension, which IEnableLogger makes available.
    /// </summary>
    public class RidePlanningService : IRidePlanningService, INotifyPropertyChanged, IEnableLogger
    {
        private readonly IEventHub eventHubService;
        private readonly V2.IPlannedRideService plannedRideService;
        private readonly IWaypointService waypointService;
        private readonly IDealerService dealerService;
        private readonly IPlaceServiceClient placeServiceClient;
        private readonly IPublicWaypointsServiceClient publicWaypointsServiceClient;
        private readonly IRoutingServiceClient routingServiceClient;
        private readonly IConfigurationService configurationService;
        private readonly IRideTypeService rideTypeService;
        private readonly IAuthStateService authStateService;
        private readonly ISynchronizer synchronizer;
        private readonly IRideRecordingRepository rideRecordingRepository;
        private readonly IThreadInvocationHelper threadHelper;
        private bool isInControlPointAdjustmentMode;
        /// <summary>
        /// Source for the routing request now in flight, or null when none is.
        /// GetRouteFromGroundGuidance cancels and replaces it on each call, and
        /// CancelPendingRoutingRequests cancels and clears it, so a newer request or a preview
        /// redraw aborts the older request.
        /// </summary>
        private CancellationTokenSource routingCancellationTokenSource;
        private PlannedRide inProgressPlannedRide;
        /// <summary>
        /// Non-generic queue whose count drives ShowUndoButton.
        /// </summary>
        private Queue plannedRideOperations;
        private TrailSystemVehicleClass? selectedVehicleClass;
        /// <summary>
        /// Starts as an empty list rather than null because the start, edit and update methods read
        /// its Count without a null test; it must stay non-null.
        /// </summary>
        private List<TrailSystemVehicleClass> selectedDesignatedTrailTypes = new List<TrailSystemVehicleClass>();
        /// <summary>
        /// The stops on either side of the control point or segment being adjusted.
        /// TurnOnControlPointMode sets them, ShowStraightSegmentsOnMap and
        /// AddControlPointToPlannedRide read them, and they are nulled whenever control point mode
        /// is switched off.
        /// </summary>
        private PlannedRideFeature anchor2Point;
        private PlannedRideFeature anchor1Point;
        private EntityColor? selectedPlannedRideColor;
        private PlannedRideFeature currentPointOnPlannedRide;
        private bool isInAdhocAdjustmentMode;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised synchronously by GetUserTrackedRideFeaturesOnMap; a handler fills
        /// UserTrackedRideFeatureIDs, and only a List&lt;string&gt; there is read and loaded from
        /// the recording repository.
        /// </summary>
        public event EventHandler<TrackedRideFeaturesEventArgs> OnUserTrackedRideFeaturesRequested;
        /// <summary>
        /// Raised around each routing request in GetRouteFromGroundGuidance with null args; the
        /// stop event also fires from StopGroundGuidanceSpinnerAnimation.
        /// </summary>
        public event EventHandler OnStartGroundGuidanceSpinnerAnimation;
        public event EventHandler OnStopGroundGuidanceSpinnerAnimation;
        /// <summary>
        /// Carries the new color after UpdateInProgressPlannedRideColor has stored it on the ride.
        /// </summary>
        public event EventHandler<EntityColor> OnPlannedRideChangedColor;

        public RidePlanningService(IEventHub eventHubService,
                                   V2.IPlannedRideService plannedRideService,
                                   IWaypointService waypointService,
                                   IDealerService dealerService,
                                   IPlaceServiceClient placeServiceClient,
                                   IPublicWaypointsServiceClient publicWaypointsServiceClient,
                                   IRoutingServiceClient routingServiceClient,
                                   IConfigurationService configurationService,
                                   IRideTypeService rideTypeService,
                                   ISynchronizer synchronizer,
                                   IRideRecordingRepository rideRecordingRepository,
                                   IAuthStateService authStateService,
                                   IThreadInvocationHelper threadHelper)
        {
            // Assigned through the property so the queue exists before anything reads
            // ShowUndoButton; no handler can be subscribed yet, so the notification it raises
            // reaches nobody.
            PlannedRideOperations = new Queue();
            this.eventHubService = eventHubService;
            this.plannedRideService = plannedRideService;
            this.waypointService = waypointService;
            this.dealerService = dealerService;
            this.placeServiceClient = placeServiceClient;
            this.publicWaypointsServiceClient = publicWaypointsServiceClient;
            this.routingServiceClient = routingServiceClient;
            this.configurationService = configurationService;
            this.rideTypeService = rideTypeService;
            this.synchronizer = synchronizer;
            this.rideRecordingRepository = rideRecordingRepository;
            this.authStateService = authStateService;
            this.threadHelper = threadHelper;
        }

        public PlannedRide InProgressPlannedRide
        {
            get => inProgressPlannedRide;
            set
            {
                if (Equals(inProgressPlannedRide, value))
                {
                    return;
                }

                // Reassigning the same ride raises nothing. Otherwise HelpMessageText,
                // IsHelpMessageBoxOkayButtonVisible and IsInRidePlanningMode are announced with
                // the ride, because they are computed from it and have no setters of their own.
                inProgressPlannedRide = value;
                RaisePropertyChanged(nameof(HelpMessageText));
                RaisePropertyChanged(nameof(IsHelpMessageBoxOkayButtonVisible));
                RaisePropertyChanged(nameof(IsInRidePlanningMode));
                RaisePropertyChanged(nameof(InProgressPlannedRide));
            }
        }

        public Queue PlannedRideOperations
        {
            get => plannedRideOperations;
            set
            {
                if (Equals(plannedRideOperations, value))
                {
                    return;
                }

                plannedRideOperations = value;
                // ShowUndoButton is computed from the queue, so it is announced only when the
                // queue object is replaced; enqueuing into the existing queue raises no
                // notification.
                RaisePropertyChanged(nameof(ShowUndoButton));
                RaisePropertyChanged(nameof(PlannedRideOperations));
            }
        }

        public TrailSystemVehicleClass? SelectedVehicleClass
        {
            get => selectedVehicleClass;
            set
            {
                if (Equals(SelectedVehicleClass, value))
                {
                    return;
                }

                selectedVehicleClass = value;
                RaisePropertyChanged(nameof(SelectedVehicleClass));
            }
        }
        /// <summary>
        /// Replacing the list notifies, but changing the existing list does not. The start, edit
        /// and update methods read the list afresh on each call, so types added in place still take
        /// effect on the next call.
        /// </summary>
        public List<TrailSystemVehicleClass> SelectedDesignatedTrailTypes
        {
            get => selectedDesignatedTrailTypes;
            set
            {
                if (Equals(SelectedDesignatedTrailTypes, value))
                {
                    return;
                }

                selectedDesignatedTrailTypes = value;
                RaisePropertyChanged(nameof(SelectedDesignatedTrailTypes));
            }
        }


        /// <summary>
        /// True from two queued operations up: a count of 1 hides the button and 2 shows it.
        /// </summary>
        public bool ShowUndoButton => PlannedRideOperations.Count > 1;
        public bool ShowRedoButton => throw new NotImplementedException();

        public PlannedRideFeature Anchor2Point
        {
            get => anchor2Point;
            // Private setters: the anchors change only in TurnOnControlPointMode, the control
            // point mode setter and ResetAdjustmentProperties.
            private set
            {
                if (Equals(anchor2Point, value))
                {
                    return;
                }

                anchor2Point = value;
                RaisePropertyChanged(nameof(Anchor2Point));
            }
        }

        public PlannedRideFeature Anchor1Point
        {
            get => anchor1Point;
            private set
            {
                if (Equals(anchor1Point, value))
                {
                    return;
                }

                anchor1Point = value;
                RaisePropertyChanged(nameof(Anchor1Point));
            }
        }

        /// <summary>
        /// Kept apart from the ride's own Color. StartEditRidePlanningMode copies a ride color in
        /// only when the ride has one, LeaveRidePlanningMode clears it, and
        /// UpdateInProgressPlannedRideColor writes both.
        /// </summary>
        public EntityColor? SelectedPlannedRideColor
        {
            get => selectedPlannedRideColor;
            set
            {
                if (Equals(SelectedPlannedRideColor, value))
                {
                    return;
                }

                selectedPlannedRideColor = value;
                RaisePropertyChanged(nameof(SelectedPlannedRideColor));
            }
        }

        public string HelpMessageText
        {
            get
            {
                // With no ride the count is null, and the switch treats null like zero, so the
                // first-step text shows before planning starts. For example, one stop gives the
                // second-step text and three stops give the line-adjustment text.
                var stopsCount = InProgressPlannedRide?.FeatureCollection.Waypoints.Count();
                switch (stopsCount)
                {
                    case null:
                    case 0:
                        return StringResources.RidePlanningHelpMessageStep1;
                    case 1:
                        return StringResources.RidePlanningHelpMessageStep2;
                    case var x when x >= 2:
                        return StringResources.RidePlanningHelpMessageAdjustLine;
                    default:
                        return string.Empty;
                }
            }
        }

        public bool IsHelpMessageBoxOkayButtonVisible
        {
            get
            {
                // The OK button appears at two stops, the same threshold at which HelpMessageText
                // switches to the line-adjustment text.
                if (InProgressPlannedRide == null)
                    return false;
                else
                    return InProgressPlannedRide.FeatureCollection.Waypoints.Count() >= 2;
            }
        }

        /// <summary>
        /// Planning mode has no flag of its own; it is on exactly while a ride is in progress.
        /// </summary>
        public bool IsInRidePlanningMode => InProgressPlannedRide != null;

        public bool IsInControlPointAdjustmentMode
        {
            get => isInControlPointAdjustmentMode;
            set
            {
                if (isInControlPointAdjustmentMode == value)
                {
                    return;
                }

                isInControlPointAdjustmentMode = value;
                RaisePropertyChanged(nameof(IsInAnyAdjustmentMode));
                RaisePropertyChanged(nameof(IsInControlPointAdjustmentMode));

                // Leaving control point mode drops both anchors, so the failure paths in
                // TurnOnControlPointMode and LeaveRidePlanningMode need no separate anchor reset.
                if (!value)
                {
                    Anchor2Point = Anchor1Point = null;
                }
            }
        }

        /// <summary>
        /// True in either mode; both mode setters announce it because it has no backing field.
        /// </summary>
        public bool IsInAnyAdjustmentMode => IsInAdhocAdjustmentMode || IsInControlPointAdjustmentMode;

        public PlannedRideFeature CurrentPointOnPlannedRide
        {
            get => currentPointOnPlannedRide;
            set
            {
                if (Equals(currentPointOnPlannedRide, value))
                {
                    return;
                }

                currentPointOnPlannedRide = value;
                RaisePropertyChanged(nameof(CurrentPointOnPlannedRide));
            }
        }

        /// <summary>
        /// AddStopToPlannedRide and ResetAdjustmentProperties switch this mode off. While it is on,
        /// ShowStraightSegmentsOnMap draws its preview from the last stop to the marker.
        /// </summary>
        public bool IsInAdhocAdjustmentMode
        {
            get => isInAdhocAdjustmentMode;
            set
            {
                if (isInAdhocAdjustmentMode == value)
                {
                    return;
                }

                isInAdhocAdjustmentMode = value;
                RaisePropertyChanged(nameof(IsInAnyAdjustmentMode));
                RaisePropertyChanged(nameof(IsInAdhocAdjustmentMode));
            }
        }

        /// <summary>
        /// Read from the ride type service on each access, so routing values follow the current
        /// ride type and not one fixed at construction.
        /// </summary>
        public AppSku RideType => rideTypeService.CurrentRideType;

        public async Task<bool> IsSnapToTrailEnabled()
        {
            // Reads the flag stored under the key that SetSnapToTrails writes; the configuration
            // service returns a property object whose Value is the flag.
            var result = await configurationService.GetPersistedProperty<bool>("SnappingToTrailsEnabled");
            return result.Value;
        }

        public async Task<bool> IsSnapToRidesEnabled()
        {
            // Same key that SetSnapToTrackedRides writes.
            var result = await configurationService.GetPersistedProperty<bool>("SnappingToRidesEnabled");
            return result.Value;
        }

        public Task StartRidePlanningMode(TrailSystemVehicleClass? selectedVehicleClass = null)
        {
            // Needs a current authenticated user object; only its Profile may be null, which
            // leaves RiderId unset.
            var authState = authStateService.CurrentAuthenticatedUser;
            var plannedRide = new PlannedRide()
            {
                RideType = this.RideType,
                RiderId = authState.Profile?.RiderId,
                Name = this.InProgressPlannedRide?.Name
            };

            // The new ride copies the name of any ride already in progress, so starting planning
            // again keeps that name; default naming is only needed when there was no ride or its
            // name was blank.
            if (this.InProgressPlannedRide == null || string.IsNullOrWhiteSpace(this.InProgressPlannedRide.Name))
            {
                // Not awaited, so this method returns before the default name exists; Save awaits
                // the same generation if the name is still blank by then.
                _ = plannedRide.GenerateDefaultNameAsync(plannedRideService, threadHelper);
            }

            // Starts from an empty Trail when no vehicle class is passed. In that case the
            // SelectedVehicleClass already stored is not used here, unlike in
            // UpdateVehicleTypeAndTrailTypesForRouting.
            Trail selectedVehicleTrail = new Trail();
            if (selectedVehicleClass.HasValue)
            {
                this.SelectedVehicleClass = selectedVehicleClass.Value;
                selectedVehicleTrail = this.SelectedVehicleClass.Value.GetTrail();
            }

            // Designated trail types are added on top of the vehicle class, so the routing trail
            // types reflect both selections.
            if (this.SelectedDesignatedTrailTypes.Count > 0)
            {
                foreach (TrailSystemVehicleClass designatedTrailType in this.SelectedDesignatedTrailTypes)
                {
                    selectedVehicleTrail.AddOtherTrail(designatedTrailType);
                }
            }

            // Each new ride gets a fresh collection holding only a track feature. The first six
            // arguments are left null, and the last two store the vehicle type and the trail
            // types; GetRouteFromGroundGuidance later reads the trail types back from these track
            // properties.
            plannedRide.FeatureCollection = new PlannedRideFeatureCollection();
            plannedRide.FeatureCollection
                .AddPlannedTrackFeature(
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    this.GetVehicleTypeForRouting(this.RideType),
                    selectedVehicleTrail.GetTrailTypesForRouting(this.RideType));

            // Assigned last, so listeners notified by the setter already see the collection and
            // track feature.
            InProgressPlannedRide = plannedRide;

            // Returns an already completed task; nothing in this method is awaited.
            return Task.CompletedTask;
        }

        public void StartEditRidePlanningMode(PlannedRide plannedRide, TrailSystemVehicleClass? selectedVehicleClass = null)
        {
            // The passed ride object itself becomes the in-progress ride, so every later edit
            // changes it directly.
            InProgressPlannedRide = plannedRide;
            // Only a stored color replaces SelectedPlannedRideColor; a ride with no color keeps
            // whatever color was selected before.
            if (plannedRide.Color.HasValue)
            {
                SelectedPlannedRideColor = plannedRide.Color.Value;
            }

            // A ride with no track feature gets a new one inserted at the head of its collection
            // before routing properties are written to it.
            var trackFeature = plannedRide.FeatureCollection.PlannedTrackFeature;
            if (trackFeature == null)
            {
                trackFeature = PlannedRideFeatureCollection.CreatePlannedTrackFeature();
                plannedRide.FeatureCollection.Insert(0, trackFeature);
            }
            // The cast requires route properties on the track feature; any other type throws
            // InvalidCastException.
            var properties = (PlannedRideFeatureRouteProperties)trackFeature.Properties;

            Trail selectedVehicleTrail = new Trail();
            if (selectedVehicleClass.HasValue)
            {
                SelectedVehicleClass = selectedVehicleClass.Value;
                selectedVehicleTrail = SelectedVehicleClass.Value.GetTrail();
            }

            if (this.SelectedDesignatedTrailTypes.Count > 0)
            {
                foreach (TrailSystemVehicleClass designatedTrailType in this.SelectedDesignatedTrailTypes)
                {
                    selectedVehicleTrail.AddOtherTrail(designatedTrailType);
                }
            }

            // Unlike StartRidePlanningMode, this overwrites the routing profile on the existing
            // track feature, so any trail choices stored with the ride give way to the current
            // selection.
            properties.VehiclePerformanceProfile = GetVehicleTypeForRouting(RideType);
            properties.RoutingTrailTypes = selectedVehicleTrail.GetTrailTypesForRouting(RideType);
        }

        public async Task Save()
        {
            // A blank name is generated and awaited here, so the upserted ride carries it.
            if (InProgressPlannedRide != null && string.IsNullOrWhiteSpace(InProgressPlannedRide.Name))
            {
                await InProgressPlannedRide.GenerateDefaultNameAsync(plannedRideService, threadHelper);
            }

            await plannedRideService.Upsert(InProgressPlannedRide);
        }

        public void LeaveRidePlanningMode()
        {
            // Clearing the ride first ends planning mode; turning off control point mode then also
            // nulls both anchors through its setter.
            InProgressPlannedRide = null;
            IsInControlPointAdjustmentMode = false;
            IsInAdhocAdjustmentMode = false;
            SelectedPlannedRideColor = null;
        }

        public void AddStopToPlannedRide(PlannedRideFeature stopToAdd,
                                         IEnumerable<PlannedRideFeature> routeSegments)
        {
            // Segments leading to the new stop are appended before the stop itself, which keeps
            // the order stop, segments, stop. They are skipped when the collection or its
            // Waypoints view is null.
            if (routeSegments != null)
            {
                if (InProgressPlannedRide.FeatureCollection?.Waypoints != null)
                {
                    InProgressPlannedRide.FeatureCollection.AddRange(routeSegments);
                }
            }

            InProgressPlannedRide.FeatureCollection.Add(stopToAdd);

            // Adding a stop ends ad hoc adjustment. CleanUp drops the preview before the ride is
            // republished, so the preview does not stay beside the real segments.
            if (IsInAdhocAdjustmentMode)
            {
                IsInAdhocAdjustmentMode = false;
            }

            CleanUp();
            UpdateInProgressPlannedRide();
        }

        public void AddControlPointToPlannedRide(ILatLon position, PlannedRideFeature controlPoint, bool convertToWaypoint)
        {
            try
            {
                // An invalid position or a missing collection skips the change, but ApplyEdit
                // below and the reset in finally still run.
                if (position.IsValid() &&  InProgressPlannedRide.FeatureCollection != null)
                {
                    GeoCoordinate coordinate = new GeoCoordinate(position);
                    // A non-negative index means the point already belongs to the ride and is
                    // being moved. A negative one means a new point is being dropped into the
                    // stretch between the anchors.
                    int controlPointIndex = InProgressPlannedRide.FeatureCollection.FindFeatureIndex(controlPoint);

                    if (controlPointIndex >= 0)
                    {
                        // Compared before any change, so the geometry is rewritten only when the
                        // point actually moved.
                        bool coordsDifferent = !((PlannedRidePointGeometry)InProgressPlannedRide.FeatureCollection[controlPointIndex].Geometry).Coordinate.Equals(coordinate);

                        if (convertToWaypoint)
                        {
                            // Converting keeps the point in place but replaces its properties with
                            // waypoint properties named after the coordinate before the move and
                            // marked as generated.
                            var oldCoord = ((PlannedRidePointGeometry)controlPoint.Geometry).Coordinate;
                            InProgressPlannedRide.FeatureCollection[controlPointIndex].Properties = new PlannedRideFeatureWaypointProperties()
                            {
                                Name = oldCoord.GetLatLongForDisplay(),
                                OriginalType = "generated"
                            };
                        }

                        if (coordsDifferent)
                        {
                            ((PlannedRidePointGeometry)InProgressPlannedRide.FeatureCollection[controlPointIndex].Geometry).Coordinate = coordinate;
                        }

                        // Segments attached to the moved point are rebuilt from the preview's
                        // routes; with no preview this step is skipped.
                        if (InProgressPlannedRide.RouteSegmentPreview != null)
                        {
                            InProgressPlannedRide.FeatureCollection.UpdateSegmentsForExistingControlPoint(controlPoint, InProgressPlannedRide.RouteSegmentPreview.RouteSegments.Select(a => a.Routes));
                        }
                    }
                    else
                    {
                        ((PlannedRidePointGeometry)controlPoint.Geometry).Coordinate = coordinate;
                        // The coordinate was assigned just above, so on this path the generated
                        // name is formatted from the new position.
                        if (convertToWaypoint)
                        {
                            var oldCoord = ((PlannedRidePointGeometry)controlPoint.Geometry).Coordinate;
                            controlPoint.Properties = new PlannedRideFeatureWaypointProperties
                            {
                                Name = oldCoord.GetLatLongForDisplay(),
                                OriginalType = "generated"
                            };
                        }
                        // Needs the anchors from TurnOnControlPointMode and a preview from
                        // ShowStraightSegmentsOnMap. A null preview throws here and is handled by
                        // the catch, which cancels the edit.
                        InProgressPlannedRide.FeatureCollection.InsertControlPointAndSegmentsBetweenAnchors(Anchor1Point, Anchor2Point, controlPoint, InProgressPlannedRide.RouteSegmentPreview.RouteSegments.Select(a => a.Routes));
                    }
                }
                // Commits the edit that TurnOnControlPointMode began with BeginEdit.
                InProgressPlannedRide.ApplyEdit();
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Failed to add control point to planned ride.");
                InProgressPlannedRide.CancelEdit();
            }
            finally
            {
                // The edit is applied on success and cancelled after a logged failure, and the
                // reset always runs, so the ride never stays in edit or adjustment mode.
                ResetAdjustmentProperties();
            }
        }

        public async Task ShowStraightSegmentsOnMap(ILatLon markerPosition)
        {
            // Cancels any routing request still in flight first; the preview drawn below uses
            // straight lines only and never calls the routing service.
            CancelPendingRoutingRequests();

            if (IsInControlPointAdjustmentMode)
            {
                if (Anchor1Point != null && Anchor2Point != null)
                {
                    // Two straight lines meet at the dragged marker, one from the first anchor and
                    // one to the second. Each is stored as its own routing result in the preview,
                    // whose routes AddControlPointToPlannedRide later passes to the collection.
                    var lineA = await CreateStraightLinesForPositions(((PlannedRidePointGeometry)Anchor1Point.Geometry).Coordinate, markerPosition);
                    var lineB = await CreateStraightLinesForPositions(markerPosition, ((PlannedRidePointGeometry)Anchor2Point.Geometry).Coordinate);

                    var firstResult = new RoutingResult();
                    firstResult.Routes.AddRange(lineA);
                    firstResult.Routes.AddRange(lineB);

                    InProgressPlannedRide.RouteSegmentPreview = new RouteSegmentPreview()
                    {
                        RouteSegments = new List<RoutingResult>() {
                            new RoutingResult() { Routes = lineA },
                            new RoutingResult() { Routes = lineB }
                        }
                    };

                    UpdateInProgressPlannedRide();
                }
            }
            else if (IsInAdhocAdjustmentMode)
            {
                // With no stops there is nothing to draw from, so only the position message below
                // is published.
                if (InProgressPlannedRide.FeatureCollection.Waypoints.Count() > 0)
                {
                    // The preview runs from the last stop in the collection to the marker; with
                    // stops A and B it draws B to the marker.
                    var latestStop = InProgressPlannedRide.FeatureCollection.Waypoints.Last();
                    var result = new RoutingResult()
                    {
                        Routes = new List<PlannedRideFeature>()
                        {
                            PlannedRideFeatureCollection.CreateRouteSegmentFeature(new List<GeoCoordinate>()
                            {
                                ((PlannedRidePointGeometry)latestStop.Geometry).Coordinate,
                                new GeoCoordinate(markerPosition.Latitude, markerPosition.Longitude)
                            })
                        }
                    };
                    InProgressPlannedRide.RouteSegmentPreview = new RouteSegmentPreview()
                    {
                        RouteSegments = new List<RoutingResult>() { result }
                    };
                    UpdateInProgressPlannedRide();
                }

                // Published whenever ad hoc mode is on, whether or not a preview line was drawn.
                eventHubService.Publish(new UpdateAdhocPositionMessage(markerPosition));
            }
        }

        public void CancelControlPointAdjustment()
        {
            // Cancels the pending edit on the ride; the reset then clears anchors, preview and
            // both modes and republishes the ride.
            InProgressPlannedRide.CancelEdit();
            ResetAdjustmentProperties();
        }

        public bool TurnOnControlPointMode(ILatLon position, PlannedRideFeature controlPointFeature = null, string segmentId = null)
        {
            // The mode and the edit start together, and each failure path below undoes both.
            IsInControlPointAdjustmentMode = true;
            InProgressPlannedRide.BeginEdit();

            if (controlPointFeature != null)
            {
                // Moving an existing control point: the anchors on either side of it bound the
                // stretch that will be redrawn.
                var controlPointAnchors = InProgressPlannedRide.FeatureCollection.FindAnchorsUsingFeature(controlPointFeature);
                if (controlPointAnchors == null)
                {
                    // Failed to find anchors, we should leave control point adjustment mode...
                    IsInControlPointAdjustmentMode = false;
                    InProgressPlannedRide.CancelEdit();
                    return false;
                }
                else
                {
                    Anchor1Point = controlPointAnchors.Item1.Feature;
                    Anchor2Point = controlPointAnchors.Item2.Feature;
                    // Now that we are in control point mode, we want to remove all route segments that reference
                    // the control point we are moving... they will be replaced once we save the adjustment...
                    InProgressPlannedRide.RouteSegmentPreview = InProgressPlannedRide.FeatureCollection.ClearSegmentsForControlPointAndConvertToPreview(controlPointFeature);
                }
            }
            else
            {
                // Two Route Segments
                // Find the Two Anchors so that we can know what to insert back after we remove the line where we'll insert a control point...

                Guid finalSegmentId;

                // A segmentId is required on this path; a null one throws here. A comma-separated
                // value is narrowed down to the listed segment nearest the tap.
                if (segmentId.Contains(","))
                {
                    // Two Segments Were Selected... 
                    // Find the closest one and replace that one...
                    var featureIds = segmentId.Split(',').Select(id => Guid.Parse(id));
                    var featuresInView = InProgressPlannedRide.FeatureCollection.Where(a => featureIds.Contains(a.Properties.Id));
                    PlannedRideFeature closestFeature = null;
                    var closestDistSoFar = double.MaxValue;
                    var tappedPos = new GeoCoordinate(position);
                    foreach (var currentFeature in featuresInView)
                    {
                        // Only the first two coordinates bound the test box, so for a line with
                        // more vertices the box covers just its first leg.
                        var coord0 = ((PlannedRideLineStringGeometry)currentFeature.Geometry).Coordinates[0];
                        var coord1 = ((PlannedRideLineStringGeometry)currentFeature.Geometry).Coordinates[1];
                        double epsilon = 1E-3;
                        double minLat = Math.Min(coord0.Latitude, coord1.Latitude);
                        double maxLat = Math.Max(coord0.Latitude, coord1.Latitude);
                        double minLon = Math.Min(coord0.Longitude, coord1.Longitude);
                        double maxLon = Math.Max(coord0.Longitude, coord1.Longitude);
                        var latInRange = minLat <= tappedPos.Latitude & tappedPos.Latitude <= maxLat;
                        // latInRange and lonInRange test the tap against the exact box. Each OR-ed
                        // pair reduces to one bound: tappedLatInRange holds when the tap is at
                        // most epsilon below minLat, and tappedLatInRange2 when it is at most
                        // epsilon above maxLat. Together they widen the latitude band by epsilon
                        // on both sides, and the longitude pair works the same way.
                        var tappedLatInRange = minLat <= tappedPos.Latitude + epsilon | minLat <= tappedPos.Latitude - epsilon;
                        var tappedLatInRange2 = tappedPos.Latitude + epsilon <= maxLat | tappedPos.Latitude - epsilon <= maxLat;
                        var lonInRange = minLon <= tappedPos.Longitude & tappedPos.Longitude <= maxLon;
                        var tappedLonInRange = minLon <= tappedPos.Longitude + epsilon | minLon <= tappedPos.Longitude - epsilon;
                        var tappedLonInRange2 = tappedPos.Longitude + epsilon <= maxLon | tappedPos.Longitude - epsilon <= maxLon;

                        // This segment has both the lat and lon of the tapped position within the end coordinates of segment which means the segment is perfectly aligned to either the latitude or the longitude
                        if ((latInRange & lonInRange) ||
                            (maxLat - minLat <= epsilon & tappedLatInRange & tappedLatInRange2 & lonInRange) ||
                            (maxLon - minLon <= epsilon & tappedLonInRange & tappedLonInRange2 & latInRange))
                        {
                            // Example: a segment from (45.0000, -93.000) to (45.0005, -93.010)
                            // spans 0.0005 degrees of latitude, under epsilon. A tap at (45.0008,
                            // -93.005) lies outside the exact box but inside the widened band with
                            // its longitude in range, so the second clause matches and the
                            // distance to the line is used.
                            var distance = currentFeature.DistanceToPoint(tappedPos);
                            if (distance < closestDistSoFar)
                            {
                                closestFeature = currentFeature;
                                closestDistSoFar = distance;
                            }
                        }
                        else
                        {
                            // A tap outside the box is scored by its distance to the nearest
                            // vertex of the segment, compared against the same running minimum.
                            foreach (var currentSegmentCoord in ((PlannedRideLineStringGeometry)currentFeature.Geometry).Coordinates)
                            {
                                var currentDist = tappedPos.DistanceInMeters(currentSegmentCoord);
                                if (currentDist < closestDistSoFar)
                                {
                                    closestFeature = currentFeature;
                                    closestDistSoFar = currentDist;
                                }
                            }
                        }
                    }
                    // If no listed ID matches a feature in the collection, closestFeature stays
                    // null and this line throws.
                    finalSegmentId = closestFeature.Properties.Id;
                }
                else
                { 
                    // A single ID is parsed directly and must be a valid GUID.
                    finalSegmentId = Guid.Parse(segmentId);
                }


                var segmentAnchors = InProgressPlannedRide.FeatureCollection.FindAnchorsUsingFeatureId(finalSegmentId);
                if (segmentAnchors == null)
                {
                    // Failed to find anchors, we should leave control point adjustment mode...
                    IsInControlPointAdjustmentMode = false;
                    InProgressPlannedRide.CancelEdit();
                    return false;
                }
                else
                {
                    Anchor1Point = segmentAnchors.Item1.Feature;
                    Anchor2Point = segmentAnchors.Item2.Feature;
                    // Everything between the two anchors is removed. Unlike the control point
                    // path, no preview is stored here; the next ShowStraightSegmentsOnMap call
                    // draws one from the marker position.
                    InProgressPlannedRide.FeatureCollection.ClearFeaturesBetweenIndices(segmentAnchors.Item1.PositionInCollection, segmentAnchors.Item2.PositionInCollection);
                }
            }

            // Republishes the ride so listeners see the cleared stretch and any new preview.
            UpdateInProgressPlannedRide();
            return true;
        }

        public async Task SetSnapToTrails(bool isEnabled)
        {
            var result = await configurationService.GetPersistedProperty<bool>("SnappingToTrailsEnabled");
            // Writes through the returned property object; IsSnapToTrailEnabled reads the same key
            // back for the routing decisions in this class.
            result.Value = isEnabled;
        }

        public async Task SetSnapToTrackedRides(bool isEnabled)
        {
            var result = await configurationService.GetPersistedProperty<bool>("SnappingToRidesEnabled");
            result.Value = isEnabled;
        }

        public async Task<ModelWithLocation> LoadModelForStop(string id, string modelType)
        {
            try
            {
                // Model types match by exact, case-sensitive string. An unrecognized type returns
                // null, as does an unreachable network. Other exceptions from the services, such
                // as a malformed GUID for a public waypoint, propagate to the caller.
                if (modelType == "waypoint")
                {
                    return await waypointService.Get(id);
                }
                else if (modelType == "dealer")
                {
                    return await dealerService.GetDealer(id);
                }
                else if (modelType == "poi")
                {
                    return await placeServiceClient.Get(id, null);
                }
                else if (modelType == "publicWaypoint")
                {
                    return await publicWaypointsServiceClient.GetPublicWaypoint(Guid.Parse(id), null);
                }
            }
            catch (NetworkUnreachableException)
            {
                return null;
            }
            return null;
        }

        public async Task DeleteWaypoint(PlannedRideFeature waypointToDelete, int occurrence = 1)
        {
            var waypointIndex = InProgressPlannedRide.FeatureCollection.FindFeatureIndex(waypointToDelete, occurrence);

            // Waypoints and viapoints are the anchor types passed to the searches on either side
            // of the deleted stop.
            var anchorTypes = new List<string>()
            {
                PlannedRideFeatureProperties.FeatureTypes.Waypoint.ToString(),
                PlannedRideFeatureProperties.FeatureTypes.Viapoint.ToString()
            };

            FeatureCollectionElement previousAnchor = InProgressPlannedRide.FeatureCollection.Previous(waypointIndex, anchorTypes);
            FeatureCollectionElement nextAnchor = InProgressPlannedRide.FeatureCollection.Next(waypointIndex, anchorTypes);

            // Four cases: the first stop clears everything before the next anchor, the last stop
            // clears everything after the previous anchor, a middle stop clears the stretch
            // between its neighbours and reconnects them, and a lone stop is simply removed.
            if (previousAnchor == null && nextAnchor != null)
            {
                InProgressPlannedRide.FeatureCollection.ClearFeaturesBeforeIndex(nextAnchor.PositionInCollection);
            }
            else if (nextAnchor == null && previousAnchor != null)
            {
                InProgressPlannedRide.FeatureCollection.ClearFeaturesAfterIndex(previousAnchor.PositionInCollection);
            }
            else if (nextAnchor != null && previousAnchor != null)
            {
                InProgressPlannedRide.FeatureCollection.ClearFeaturesBetweenIndices(previousAnchor.PositionInCollection, nextAnchor.PositionInCollection);
                IEnumerable<PlannedRideFeature> newStraightLineFeatures = null;
                // Routing is tried only when ShouldCallGroundGuidance allows it, and an empty
                // routed result falls back to a straight line. A cancelled request returns from
                // the method with the stretch already cleared, nothing inserted and no republish.
                if (await ShouldCallGroundGuidance())
                {
                    try
                    {
                        newStraightLineFeatures = (await RecalculatePlannedRideWithGroundGuidance(previousAnchor.Feature, nextAnchor.Feature)).SelectMany(a => a.Routes);
                        if (newStraightLineFeatures.Count() == 0)
                        {
                            newStraightLineFeatures = await CreateStraightLinesForAnchorPoints(previousAnchor.Feature, nextAnchor.Feature);
                        }
                    }
                    catch (TaskCanceledException)
                    {
                        return;
                    }
                }
                else
                {
                    newStraightLineFeatures = await CreateStraightLinesForAnchorPoints(previousAnchor.Feature, nextAnchor.Feature);
                }

                // New segments go directly after the previous anchor; with the previous anchor at
                // 3 they start at 4 and push the next anchor right.
                InProgressPlannedRide.FeatureCollection.InsertSegmentsAndGetNextIndex(newStraightLineFeatures, previousAnchor.PositionInCollection + 1);
            }
            else
            {
                InProgressPlannedRide.FeatureCollection.RemoveAt(waypointIndex);
            }

            // Republishes before CleanUp, so the published ride may still carry a preview that
            // CleanUp clears afterwards.
            UpdateInProgressPlannedRide();
            CleanUp();
        }

        public async Task<bool> IsGroundGuidanceOn()
        {
            // True if either snapping flag is set. This is looser than ShouldCallGroundGuidance,
            // which also needs tracked rides when only ride snapping is on.
            bool snappingToRidesEnabled = await IsSnapToRidesEnabled();
            return snappingToRidesEnabled || await IsSnapToTrailEnabled();
        }

        public async Task DeleteControlPoint(PlannedRideFeature currentPointOnPlannedRideParam)
        {
            if (InProgressPlannedRide == null)
            {
                return;
            }

            try
            {
                var currentPointOnPlannedRide = currentPointOnPlannedRideParam;
                // The edit begun in TurnOnControlPointMode is cancelled before the lookup, so the
                // index and anchors come from the ride as it stands after the cancellation.
                InProgressPlannedRide.CancelEdit();
                var controlPointIndex = InProgressPlannedRide.FeatureCollection.FindFeatureIndex(currentPointOnPlannedRide);

                var anchorTypes = new List<string>()
                {
                    PlannedRideFeatureProperties.FeatureTypes.Waypoint.ToString(),
                    PlannedRideFeatureProperties.FeatureTypes.Viapoint.ToString()
                };

                FeatureCollectionElement previousAnchor = InProgressPlannedRide.FeatureCollection.Previous(controlPointIndex, anchorTypes);
                FeatureCollectionElement nextAnchor = InProgressPlannedRide.FeatureCollection.Next(controlPointIndex, anchorTypes);
                // A control point needs anchors on both sides. A missing one throws at this line,
                // before anything is cleared, and the catch below logs it.
                InProgressPlannedRide.FeatureCollection.ClearFeaturesBetweenIndices(previousAnchor.PositionInCollection, nextAnchor.PositionInCollection);
                IEnumerable<PlannedRideFeature> newStraightLineFeatures = null;
                // Unlike DeleteWaypoint, this check uses IsGroundGuidanceOn.
                // RecalculatePlannedRideWithGroundGuidance still applies the stricter check and
                // returns null when it fails, and the null test below turns that into a straight
                // line.
                if (await IsGroundGuidanceOn())
                {
                    try
                    {
                        newStraightLineFeatures = (await RecalculatePlannedRideWithGroundGuidance(previousAnchor.Feature, nextAnchor.Feature))?.SelectMany(a => a.Routes);
                        if (newStraightLineFeatures == null || !newStraightLineFeatures.Any())
                        {
                            newStraightLineFeatures = await CreateStraightLinesForAnchorPoints(previousAnchor.Feature, nextAnchor.Feature);
                        }
                    }
                    catch (TaskCanceledException)
                    {
                        // On cancellation the method returns before ResetAdjustmentProperties, so
                        // the anchors and mode stay as they were and the cleared stretch stays
                        // empty.
                        return;
                    }
                }
                else
                {
                    newStraightLineFeatures = await CreateStraightLinesForAnchorPoints(previousAnchor.Feature, nextAnchor.Feature);
                }

                InProgressPlannedRide.FeatureCollection.InsertSegmentsAndGetNextIndex(newStraightLineFeatures, previousAnchor.PositionInCollection + 1);
                // The reset runs only on success; after a logged failure the adjustment state
                // stays set.
                ResetAdjustmentProperties();
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Failed to delete control point from planned ride.");
            }
        }

        public int GetNextStopNumber()
        {
            // Example: with two waypoints the next stop is numbered 3.
            return InProgressPlannedRide.FeatureCollection.Waypoints.Count() + 1;
        }

        public double GetTotalDistanceOfSegments(PlannedRideFeature currentWaypointFeature)
        {
            double distance = 0;
            // Only waypoints are listed, so the next element found is the next stop, not the next
            // feature in the collection.
            var plannedRideFeatures = InProgressPlannedRide.FeatureCollection.Waypoints?.ToList();
            if (currentWaypointFeature is not null && plannedRideFeatures is not null)
            {
                // Matched by property ID. A missing ID gives -1, and the element after it is then
                // the first waypoint.
                int index = plannedRideFeatures.FindIndex(x => x.Properties.Id == currentWaypointFeature.Properties.Id);
                if(index + 1 <= plannedRideFeatures.Count())
                {
                    // For the last waypoint there is no next one, and ElementAtOrDefault yields
                    // null.
                    var nextWaypointFeature = plannedRideFeatures.ElementAtOrDefault(index + 1);
                    int indexOfFeeatureCollection = InProgressPlannedRide.FeatureCollection.IndexOf(currentWaypointFeature);
                    int indexOfNextWaypointFeatureCollection = InProgressPlannedRide.FeatureCollection.IndexOf(nextWaypointFeature);
                    if (indexOfFeeatureCollection != -1 && indexOfNextWaypointFeatureCollection != -1)
                    {
                        // Adds the per-index distances from just after the current stop up to, but
                        // not including, the next stop; with the current stop at 1 and the next at
                        // 4, indices 2 and 3 are added. If the next stop is not beyond current
                        // plus one, the loop runs to the end of the collection instead.
                        for (int indexOfEachSegment = indexOfFeeatureCollection + 1; indexOfEachSegment < (indexOfFeeatureCollection + 1 < indexOfNextWaypointFeatureCollection ? indexOfNextWaypointFeatureCollection : InProgressPlannedRide.FeatureCollection.Count); indexOfEachSegment++)
                        {
                            distance += InProgressPlannedRide.FeatureCollection.GetDistanceBetweenWaypoints(indexOfEachSegment);
                        }
                    }
                }
            }
            return distance;
        }

        public void UpdateVehicleTypeAndTrailTypesForRouting()
        {
            // Refreshes the routing profile after the vehicle or trail selections change; a ride
            // with no track feature is left as it is.
            var trackFeature = InProgressPlannedRide.FeatureCollection.PlannedTrackFeature;
            if (trackFeature != null)
            {
                var properties = (PlannedRideFeatureRouteProperties)trackFeature.Properties;

                Trail selectedVehicleTrail = new Trail();
                // Uses the stored SelectedVehicleClass, so a class chosen earlier still applies
                // here.
                if (SelectedVehicleClass.HasValue)
                {
                    selectedVehicleTrail = SelectedVehicleClass.Value.GetTrail();
                }

                if (this.SelectedDesignatedTrailTypes.Count > 0)
                {
                    foreach (TrailSystemVehicleClass designatedTrailType in this.SelectedDesignatedTrailTypes)
                    {
                        selectedVehicleTrail.AddOtherTrail(designatedTrailType);
                    }
                }

                properties.VehiclePerformanceProfile = GetVehicleTypeForRouting(RideType);
                properties.RoutingTrailTypes = selectedVehicleTrail.GetTrailTypesForRouting(RideType);
            }
        }

        public async Task<IEnumerable<RoutingResult>> GetRouteFromGroundGuidance(IEnumerable<Tuple<ILatLon, ILatLon>> lineSegmentPoints)
        {
            IEnumerable<RoutingResult> plannedRideFeatureList = new List<RoutingResult>();

            // Gathered before the request; the list is empty unless ride snapping is on and the
            // ride has a stop.
            var userTrackedRides = await GetUserTrackedRideFeaturesOnMap();

            List<String> selectedTrailOptions = null;
            var isSnapToTrails = await IsSnapToTrailEnabled();
            var trackFeature = InProgressPlannedRide.FeatureCollection.PlannedTrackFeature;
            if (trackFeature != null)
            {
                var properties = (PlannedRideFeatureRouteProperties)trackFeature.Properties;
                // Trail types are sent only when trail snapping is on; otherwise null goes to the
                // routing client.
                if (isSnapToTrails)
                {
                    selectedTrailOptions = properties.RoutingTrailTypes;
                }
            }
            var vehicleType = GetVehicleTypeForRouting(RideType);


            try
            {
                StartGGSpinnerAnimation();
                // Any earlier request that still holds the shared source is cancelled before a
                // fresh source is created for this one.
                if (routingCancellationTokenSource != null)
                {
                    routingCancellationTokenSource.Cancel();
                }
                routingCancellationTokenSource = new CancellationTokenSource();
                plannedRideFeatureList = await routingServiceClient.GetRoute(lineSegmentPoints, vehicleType, selectedTrailOptions, null, null, null, userTrackedRides, routingCancellationTokenSource);
            }
            catch (NetworkUnreachableException)
            {
            }
            finally
            {
                // An unreachable network leaves the empty list in place, so callers get no routes
                // rather than an exception. Other exceptions propagate after this block stops the
                // spinner and clears the token source.
                StopGGSpinnerAnimation();
                routingCancellationTokenSource = null;
            }

            // Every returned segment is stamped with the snapping flags as they stand after the
            // request, read afresh. The cast requires each route feature to carry segment
            // properties.
            var isSnapToRidesEnabled = await this.IsSnapToRidesEnabled();
            var isSnapToTrailEnabled = await this.IsSnapToTrailEnabled();
            foreach (var result in plannedRideFeatureList)
            {
                var currentFeatureList = result.Routes;
                foreach (var currentFeature in currentFeatureList)
                {
                    var currentFeatureProperties = (PlannedRideFeatureSegmentProperties)currentFeature.Properties;
                    currentFeatureProperties.SnapToRides = isSnapToRidesEnabled;
                    currentFeatureProperties.SnapToTrail = isSnapToTrailEnabled;
                }
            }
            
            return plannedRideFeatureList;
        }

        public PlannedRideFeature GetClosestFeaturePoint(PlannedRide plannedRide, ILatLon tappedPos)
        {
            PlannedRideFeature closestFeature = null;
            double closestDistSoFar = double.MaxValue;
            // Scores each point by the sum of absolute degree differences, not by meters. For a
            // tap at (10.0, 20.0), a point at (10.1, 20.2) scores 0.3; on a tie the earlier point
            // is kept, and the result is null when the ride has no points.
            if (plannedRide.FeatureCollection.AllPoints != null)
            {
                foreach (PlannedRideFeature currentFeature in plannedRide.FeatureCollection.AllPoints)
                {
                    GeoCoordinate currentFeatureCoord = ((PlannedRidePointGeometry)currentFeature.Geometry).Coordinate;
                    double latitudeDiff = Math.Abs(currentFeatureCoord.Latitude - tappedPos.Latitude);
                    double longitudeDiff = Math.Abs(currentFeatureCoord.Longitude - tappedPos.Longitude);
                    double sumOfDiff = latitudeDiff + longitudeDiff;
                    if (sumOfDiff.CompareTo(closestDistSoFar) < 0)
                    {
                        closestFeature = currentFeature;
                        closestDistSoFar = sumOfDiff;
                    }
                }
            }
            return closestFeature;
        }

        public void StopGroundGuidanceSpinnerAnimation()
        {
            StopGGSpinnerAnimation();
        }

        public async Task ChangeStopIndex(int originalIndex, int newIndex)
        {
            //take out the stop the user wants to move, RemoveAt(the point before)
            //take out the stop the user wants to move, RemoveAt(the point after)
            //Stop the User wants to Move RemoveAt(stop being displaced_previous)
            //Stop's Being Displaced Before RemoveAt(The Stop the User wants to move)
            //Stop the User wants to move Before RemoveAt(the point after)
            //"Stop the User wants to move after" RemoveAt(stop being displaced)

            if (originalIndex == newIndex || newIndex == originalIndex + 1)
            {
                // Dropping a stop at its own index or at the index right after it keeps the order,
                // for example moving stop 2 to 2 or to 3, so nothing changes.
                return;
            }

            IEnumerable<PlannedRideFeature> waypoints = InProgressPlannedRide.FeatureCollection.Waypoints;
            int waypointCount = waypoints.Count();
            PlannedRideFeature stopToMoveBefore = null;
            PlannedRideFeature stopToMove = null;
            PlannedRideFeature stopToMoveAfter = null;
            PlannedRideFeature stopBeingDisplacedBefore = null;
            PlannedRideFeature stopBeingDisplaced = null;
            // Read once and reused for all three reconnections below.
            bool isGroundGuidanceOn = await IsGroundGuidanceOn();
            int stopToMoveBeforeIndex = -1;
            int stopToMoveIndex = -1;
            int stopToMoveAfterIndex = -1;
            int stopBeingDisplacedBeforeIndex = -1;
            int stopBeingDisplacedIndex = -1;

            // One pass records, for the moved stop, its neighbours, the stop it will land in front
            // of and that stop's predecessor, both the place among the stops (stopIndex) and the
            // collection index (i). Only features typed Waypoint are counted.
            int stopIndex = 0;
            for (int i = 0; i < InProgressPlannedRide.FeatureCollection.Count; i++)
            {
                PlannedRideFeature feature = InProgressPlannedRide.FeatureCollection[i];
                if (feature.Properties.FeatureType == PlannedRideFeatureProperties.FeatureTypes.Waypoint.ToString())
                {
                    if (originalIndex > 0 && stopIndex == originalIndex - 1)
                    {
                        stopToMoveBefore = feature;
                        stopToMoveBeforeIndex = i;
                    }

                    if (stopIndex == originalIndex)
                    {
                        stopToMove = feature;
                        stopToMoveIndex = i;
                    }

                    if (originalIndex < waypointCount - 1 && stopIndex == originalIndex + 1)
                    {
                        stopToMoveAfter = feature;
                        stopToMoveAfterIndex = i;
                    }

                    if (newIndex > 0 && stopIndex == newIndex - 1)
                    {
                        stopBeingDisplacedBefore = feature;
                        stopBeingDisplacedBeforeIndex = i;
                    }

                    if (stopIndex == newIndex)
                    {
                        stopBeingDisplaced = feature;
                        stopBeingDisplacedIndex = i;
                    }

                    stopIndex++;
                }
            }

            // Example with [track, W0, s, W1, s, W2, s, W3], moving W3 (index 3) to 1. W3 has no
            // follower, so the last-stop branch removes s and W3 at 6 and 7, and clearing between
            // W0 and W1 removes s at 2. W3 is inserted at 2, then a line W0 to W3 goes in at 2 and
            // a line W3 to W1 at 4, giving [track, W0, s, W3, s, W1, s, W2].
            int rangeStartIndex = -1;
            int itemsToRemove = 0;

            // Each branch removes the moved stop together with the segments joining it to its
            // neighbours: a middle stop loses both sides, the first stop the segments after it,
            // the last stop those before it.
            if (stopToMoveBeforeIndex >= 0 && stopToMoveAfterIndex >= 0)
            {
                rangeStartIndex = stopToMoveBeforeIndex + 1;
                itemsToRemove = stopToMoveAfterIndex - stopToMoveBeforeIndex - 1;
                InProgressPlannedRide.FeatureCollection.RemoveRange(rangeStartIndex, itemsToRemove);

                // The following stop moves left by the removed count; the preceding stop lies
                // before the range and keeps its index.
                stopToMoveAfterIndex -= itemsToRemove;
            }
            else if (stopToMoveBeforeIndex < 0)
            {
                rangeStartIndex = stopToMoveIndex;
                itemsToRemove = stopToMoveAfterIndex - stopToMoveIndex;
                InProgressPlannedRide.FeatureCollection.RemoveRange(rangeStartIndex, itemsToRemove);
            }
            else if (stopToMoveAfterIndex < 0)
            {
                rangeStartIndex = stopToMoveBeforeIndex + 1;
                itemsToRemove = stopToMoveIndex - stopToMoveBeforeIndex;
                InProgressPlannedRide.FeatureCollection.RemoveRange(rangeStartIndex, itemsToRemove);
            }

            // Indices after the removed range move left by its length; a displaced predecessor
            // lying strictly inside the range is dropped to -1.
            if (rangeStartIndex < stopBeingDisplacedBeforeIndex && rangeStartIndex + itemsToRemove > stopBeingDisplacedBeforeIndex)
            {
                stopBeingDisplacedBeforeIndex = -1;
            }

            if (rangeStartIndex <= stopBeingDisplacedBeforeIndex)
            {
                stopBeingDisplacedBeforeIndex -= itemsToRemove;
            }

            if (rangeStartIndex <= stopBeingDisplacedIndex)
            {
                stopBeingDisplacedIndex -= itemsToRemove;
            }

            // The stretch between the displaced stop and its predecessor is cleared, keeping both
            // stops, to make room for the moved stop and its two new connections.
            if (stopBeingDisplacedBeforeIndex >= 0)
            {
                rangeStartIndex = stopBeingDisplacedBeforeIndex + 1;
                itemsToRemove = stopBeingDisplacedIndex - stopBeingDisplacedBeforeIndex - 1;
                InProgressPlannedRide.FeatureCollection.RemoveRange(rangeStartIndex, itemsToRemove);

                stopBeingDisplacedIndex -= itemsToRemove;

                if (stopToMoveBeforeIndex >= rangeStartIndex)
                {
                    stopToMoveBeforeIndex -= itemsToRemove;
                }
            }

            // The moved stop goes in front of the displaced stop, and indices at or past the
            // insertion point move right by one.
            InProgressPlannedRide.FeatureCollection.Insert(stopBeingDisplacedIndex, stopToMove);

            if (stopToMoveBeforeIndex >= stopBeingDisplacedIndex)
            {
                stopToMoveBeforeIndex = ++stopToMoveBeforeIndex;

                if (stopToMoveAfterIndex >= 0)
                {
                    stopToMoveAfterIndex++;
                }
            }

            // Points at the displaced stop again, which the insertion pushed right by one.
            stopBeingDisplacedIndex++;

            // Only a middle stop leaves a gap. Its old neighbours are first joined by a straight
            // line and the ride is republished, and routing may then replace that line.
            if (stopToMoveBeforeIndex >= 0 && stopToMoveAfterIndex >= 0)
            {
                IEnumerable<PlannedRideFeature> newStraightLineFeatures = await CreateStraightLinesForPositions(((PlannedRidePointGeometry)stopToMoveBefore.Geometry).Coordinate, ((PlannedRidePointGeometry)stopToMoveAfter.Geometry).Coordinate);
                InProgressPlannedRide.FeatureCollection.InsertRange(stopToMoveBeforeIndex + 1, newStraightLineFeatures);

                eventHubService.Publish(new ShowInProgressPlannedRideMessage(InProgressPlannedRide));

                // Adjust the target to account for the newly inserted segments
                if (stopBeingDisplacedIndex >= stopToMoveBeforeIndex + 1)
                {
                    stopBeingDisplacedIndex++;
                }

                if (stopBeingDisplacedBeforeIndex >= 0 && stopBeingDisplacedBeforeIndex >= stopToMoveBeforeIndex + 1)
                {
                    stopBeingDisplacedBeforeIndex++;
                }

                // Now we need to recalculate the segments between stop before and stop after the stop we moved...
                if (isGroundGuidanceOn)
                {
                    try
                    {
                        IEnumerable<RoutingResult> bestRoute = await RecalculatePlannedRideWithGroundGuidance(stopToMoveBefore, stopToMoveAfter);
                        if (bestRoute != null && bestRoute.Any())
                        {
                            // The one straight line inserted above is swapped for the routed
                            // segments; with n routed segments, later indices move right by n - 1.
                            InProgressPlannedRide.FeatureCollection.RemoveRange(stopToMoveBeforeIndex + 1, 1);

                            IEnumerable<PlannedRideFeature> allRoutingFeatures = bestRoute.SelectMany(a => a.Routes);

                            InProgressPlannedRide.FeatureCollection.InsertSegmentsAndGetNextIndex(allRoutingFeatures, stopToMoveBeforeIndex + 1);

                            eventHubService.Publish(new ShowInProgressPlannedRideMessage(InProgressPlannedRide));

                            int routeResultsCount = allRoutingFeatures.Count();
                            if (routeResultsCount > 1)
                            {
                                // We removed 1 thing in insert, we need to account for the extra items...
                                if (stopBeingDisplacedBeforeIndex >= 0 && stopBeingDisplacedBeforeIndex >= stopToMoveBeforeIndex + 1)
                                {
                                    stopBeingDisplacedBeforeIndex += routeResultsCount - 1;
                                }

                                if (stopBeingDisplacedIndex >= stopToMoveBeforeIndex + 1)
                                {
                                    stopBeingDisplacedIndex += routeResultsCount - 1;
                                }
                            }
                        }
                    }
                    catch (TaskCanceledException)
                    {
                        // Cancellation stops the reordering partway, and the straight lines
                        // already inserted stay in place.
                        return;
                    }
                }
            }

            // Connects the displaced stop's predecessor to the moved stop in the same
            // straight-then-routed way; skipped when the stop moves to the front.
            if (stopBeingDisplacedBeforeIndex >= 0)
            {
                IEnumerable<PlannedRideFeature> newStraightLineFeatures = await CreateStraightLinesForPositions(((PlannedRidePointGeometry)stopBeingDisplacedBefore.Geometry).Coordinate, ((PlannedRidePointGeometry)stopToMove.Geometry).Coordinate);

                InProgressPlannedRide.FeatureCollection.InsertRange(stopBeingDisplacedBeforeIndex + 1, newStraightLineFeatures);

                eventHubService.Publish(new ShowInProgressPlannedRideMessage(InProgressPlannedRide));

                stopBeingDisplacedIndex++;
                if (isGroundGuidanceOn)
                {
                    try
                    {
                        IEnumerable<RoutingResult> bestRoute = await RecalculatePlannedRideWithGroundGuidance(stopBeingDisplacedBefore, stopToMove);
                        if (bestRoute != null && bestRoute.Any())
                        {
                            InProgressPlannedRide.FeatureCollection.RemoveRange(stopBeingDisplacedBeforeIndex + 1, 1);

                            IEnumerable<PlannedRideFeature> allRoutingFeatures = bestRoute.SelectMany(a => a.Routes);

                            InProgressPlannedRide.FeatureCollection.InsertSegmentsAndGetNextIndex(allRoutingFeatures, stopBeingDisplacedBeforeIndex + 1);

                            eventHubService.Publish(new ShowInProgressPlannedRideMessage(InProgressPlannedRide));

                            int routeResultsCount = allRoutingFeatures.Count();
                            if (routeResultsCount > 1)
                            {
                                // We removed 1 thing (the direct line) but inserted multiple things, account for that...
                                if (stopBeingDisplacedIndex >= stopBeingDisplacedBeforeIndex + 1)
                                {
                                    stopBeingDisplacedIndex += routeResultsCount - 1;
                                }
                            }
                        }
                    }
                    catch (TaskCanceledException)
                    {
                        return;
                    }
                }
            }

            // The last connection, from the moved stop to the displaced stop, is added on every
            // path that gets here; stopBeingDisplacedIndex is the insertion point just in front of
            // the displaced stop.
            var result = await CreateStraightLinesForPositions(((PlannedRidePointGeometry)stopToMove.Geometry).Coordinate, ((PlannedRidePointGeometry)stopBeingDisplaced.Geometry).Coordinate);
            InProgressPlannedRide.FeatureCollection.InsertRange(stopBeingDisplacedIndex, result);
            eventHubService.Publish(new ShowInProgressPlannedRideMessage(InProgressPlannedRide));
            if (isGroundGuidanceOn)
            {
                try
                {
                    IEnumerable<RoutingResult> bestRoute = await RecalculatePlannedRideWithGroundGuidance(stopToMove, stopBeingDisplaced);
                    if (bestRoute != null && bestRoute.Any())
                    {
                        InProgressPlannedRide.FeatureCollection.RemoveRange(stopBeingDisplacedIndex, 1);
                        InProgressPlannedRide.FeatureCollection.InsertSegmentsAndGetNextIndex(bestRoute.SelectMany(a => a.Routes), stopBeingDisplacedIndex);
                        eventHubService.Publish(new ShowInProgressPlannedRideMessage(InProgressPlannedRide));
                    }
                }
                catch (TaskCanceledException)
                {
                    //no-op
                }
            }
        }

        public bool MigratePlannedRideToV2StructureIfNeeded(PlannedRide plannedRide)
        {
            // Geometry on the track feature marks the older layout, where one line holds the whole
            // route. Without it the ride is already split into segments, and false is returned.
            PlannedRideFeature trackFeature = plannedRide.FeatureCollection.PlannedTrackFeature;
            if (trackFeature.Geometry != null)
            {
                var allPoints = plannedRide.FeatureCollection;
                // The collection is rebuilt as track feature, first point, then alternating
                // segment and point.
                plannedRide.FeatureCollection = new PlannedRideFeatureCollection();
                plannedRide.FeatureCollection.Add(trackFeature);
                var pointsEnumerator = allPoints.AllPoints.GetEnumerator();
                pointsEnumerator.MoveNext();
                plannedRide.FeatureCollection.Add(pointsEnumerator.Current); // waypoints
                int index = 0;
                List<GeoCoordinate> allCoordinates = ((PlannedRideLineStringGeometry)trackFeature.Geometry).Coordinates;
                while (pointsEnumerator.MoveNext())
                {
                    var currentPoint = pointsEnumerator.Current;
                    // Once the coordinates run out, the remaining points are added with no segment
                    // before them.
                    if (index < allCoordinates.Count)
                    {
                        var newRouteFeature = PlannedRideFeatureCollection.CreateRouteSegmentFeature(new List<GeoCoordinate>());
                        var newRouteFeatureCoords = (PlannedRideLineStringGeometry)newRouteFeature.Geometry;
                        // Coordinates are taken up to and including the one equal to the current
                        // point, and index is not advanced past the match, so consecutive segments
                        // share that endpoint. Example: coordinates A B C D E with points at A, C
                        // and E give segments [A B C] and [C D E].
                        for (; index < allCoordinates.Count; index++)
                        {
                            var currentCoord = allCoordinates[index];
                            newRouteFeatureCoords.Coordinates.Add(currentCoord);
                            if (currentCoord.Equals(((PlannedRidePointGeometry)currentPoint.Geometry).Coordinate))
                            {
                                break;
                            }
                        }

                        plannedRide.FeatureCollection.Add(newRouteFeature);
                    }

                    plannedRide.FeatureCollection.Add(currentPoint);
                }

                // With the geometry cleared, a second call returns false.
                trackFeature.Geometry = null;

                return true;
            }
            return false;
        }

        public void ClearRouteSegmentPreview()
        {
            if (InProgressPlannedRide != null)
            {
                InProgressPlannedRide.RouteSegmentPreview = null;
                UpdateInProgressPlannedRide();
            }
        }

        public double CalculateTotalDistanceOfRoute(IEnumerable<RouteStopViewModel> waypoints)
        {
            double totalDistance = 0.0;
            // An empty list returns 0 and leaves the stored length unchanged. Otherwise the sum of
            // the stops' distances is also written to the track feature's TotalLengthInMeters;
            // SingleOrDefault throws if more than one track feature exists.
            if (waypoints.Any())
            {
                totalDistance = waypoints.Sum(x => x.TotalDistance);
                var distanceFeatureProperties = (PlannedRideFeatureRouteProperties)(InProgressPlannedRide.FeatureCollection?.Where(a => a.Properties.FeatureType == PlannedRideFeatureProperties.FeatureTypes.PlannedTrack.ToString())?.SingleOrDefault())?.Properties;
                if (distanceFeatureProperties != null)
                {
                    distanceFeatureProperties.TotalLengthInMeters = totalDistance;
                }
            }
            return totalDistance;
        }

        public async Task<bool> ShouldCallGroundGuidance()
        {
            IEnumerable<JObject> userTrackedRides = await GetUserTrackedRideFeaturesOnMap();
            bool isSnapToRides = await IsSnapToRidesEnabled();
            bool isSnapToTrails = await IsSnapToTrailEnabled();
            // The condition reduces to trail snapping on, or ride snapping on with at least one
            // tracked ride. Example: rides on, trails off and no tracked rides found gives false.
            if ((isSnapToRides && isSnapToTrails) ||
                isSnapToTrails ||
                ((userTrackedRides != null && userTrackedRides.Count() > 0) && isSnapToRides)
               )
            {
                return true;
            }

            return false;
        }

        public void CleanUp()
        {
            // Only clears the preview and publishes nothing; callers republish on their own.
            if(InProgressPlannedRide != null)
            {
                InProgressPlannedRide.RouteSegmentPreview = null;
            }
        }

        public void CancelPendingRoutingRequests()
        {
            if (routingCancellationTokenSource != null)
            {
                // Nulled after cancelling, so the next GetRouteFromGroundGuidance call does not
                // cancel the same source again.
                routingCancellationTokenSource.Cancel();
                routingCancellationTokenSource = null;
            }
        }

        public void UpdateInProgressPlannedRideColor(EntityColor entityColor)
        {
            // Stores the color as the selection and on the ride, redraws the ride, notifies color
            // subscribers and asks the route detail panel to refresh, in that order.
            SelectedPlannedRideColor = entityColor;
            this.InProgressPlannedRide.Color = entityColor;
            eventHubService.Publish(new ShowInProgressPlannedRideMessage(this.InProgressPlannedRide));
            OnPlannedRideChangedColor?.Invoke(this, entityColor);
            eventHubService.Publish(new UpdateRouteDetailPanelMessage());
        }

        private void ResetAdjustmentProperties()
        {
            // Requires a ride in progress. The drawer-close message goes out first, then the
            // anchors and preview are cleared and the ride is republished before both modes are
            // switched off.
            eventHubService.Publish(new CloseRidePlanningDrawerMessage());
            Anchor1Point = null;
            Anchor2Point = null;
            InProgressPlannedRide.RouteSegmentPreview = null;
            UpdateInProgressPlannedRide();
            IsInControlPointAdjustmentMode = false;
            IsInAdhocAdjustmentMode = false;
        }

        private async Task<List<PlannedRideFeature>> CreateStraightLinesForAnchorPoints(PlannedRideFeature pointA, PlannedRideFeature pointB)
        {
            // Both features must have point geometry; the cast fails for line features.
            var positionA = ((PlannedRidePointGeometry)pointA.Geometry).Coordinate;
            var positionB = ((PlannedRidePointGeometry)pointB.Geometry).Coordinate;
            return await this.CreateStraightLinesForPositions(positionA, positionB);
        }

        private async Task<List<PlannedRideFeature>> CreateStraightLinesForPositions(ILatLon positionA, ILatLon positionB)
        {
            // Awaits only the two snapping flags, which are stamped on the single two-point
            // segment returned in the list.
            var isSnapToTrails = await this.IsSnapToTrailEnabled();
            var isSnapToRides = await this.IsSnapToRidesEnabled();
            List<PlannedRideFeature> lineFeaturesList = new List<PlannedRideFeature>();
            lineFeaturesList.Add(PlannedRideFeatureCollection.CreateRouteSegmentFeature(new List<GeoCoordinate>() {
                new GeoCoordinate(positionA.Latitude, positionA.Longitude),
                new GeoCoordinate(positionB.Latitude, positionB.Longitude)
            }, null, isSnapToTrails, isSnapToRides));

            return lineFeaturesList;
        }

        private async Task<IEnumerable<RoutingResult>> RecalculatePlannedRideWithGroundGuidance(PlannedRideFeature prevPointFeature, PlannedRideFeature nextPointFeature)
        {
            IEnumerable<RoutingResult> results = null;
            // A single pair, from the previous point to the next, is routed.
            var segments = new List<Tuple<ILatLon, ILatLon>>()
                {
                    new Tuple<ILatLon, ILatLon>(((PlannedRidePointGeometry)prevPointFeature.Geometry).Coordinate, ((PlannedRidePointGeometry)nextPointFeature.Geometry).Coordinate)
                };
            try
            {
                // When ShouldCallGroundGuidance returns false, results stays null, and callers
                // test for that.
                if (await ShouldCallGroundGuidance())
                {
                    results = await GetRouteFromGroundGuidance(segments);
                }
            }
            catch (TaskCanceledException)
            {
                // Cancellation is rethrown so callers can abandon their edit. Any other failure
                // becomes one straight-line segment, built without the snapping flags that
                // CreateStraightLinesForPositions sets.
                throw;
            }
            catch
            {
                PlannedRideFeature straightLine = PlannedRideFeatureCollection.CreateRouteSegmentFeature(new List<GeoCoordinate>() {
                    ((PlannedRidePointGeometry)prevPointFeature.Geometry).Coordinate,
                    ((PlannedRidePointGeometry)nextPointFeature.Geometry).Coordinate
                });

                RoutingResult routingResult = new RoutingResult() {
                    Routes = new List<PlannedRideFeature>() {
                        straightLine
                    }
                };

                results = new List<RoutingResult>() { routingResult };
            }

            return results;
        }

        private void UpdateInProgressPlannedRide()
        {
            // Republishes the ride and announces again the properties computed from it;
            // IsInRidePlanningMode is not raised because the ride reference has not changed.
            eventHubService.Publish(new ShowInProgressPlannedRideMessage(InProgressPlannedRide));
            RaisePropertyChanged(nameof(HelpMessageText));
            RaisePropertyChanged(nameof(IsHelpMessageBoxOkayButtonVisible));
            RaisePropertyChanged(nameof(InProgressPlannedRide));
        }

        private void RaisePropertyChanged([CallerMemberName] String propertyName = "")
        {
            // Every caller in this class passes the name explicitly, so CallerMemberName only
            // supplies a fallback.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private async Task<IEnumerable<JObject>> GetUserTrackedRideFeaturesOnMap()
        {
            List<JObject> userTrackedRides = new List<JObject>();
            // Throws if no ride is in progress. Tracked rides are gathered only when ride snapping
            // is on and the ride has at least one stop.
            bool plannedRideHasAtLeastOneStop = InProgressPlannedRide.FeatureCollection.Waypoints.Count() > 0;
            bool snapToRidesEnabled = await IsSnapToRidesEnabled();
            if (snapToRidesEnabled && plannedRideHasAtLeastOneStop)
            {
                TrackedRideFeaturesEventArgs args = new TrackedRideFeaturesEventArgs();
                // The handler runs synchronously and fills the args; the IDs are read only if it
                // stored a List<string>.
                OnUserTrackedRideFeaturesRequested?.Invoke(this, args);
                if (args.UserTrackedRideFeatureIDs is List<string> userTrackedRidesFeatures)
                {
                    foreach (string trackedRideFeatureID in userTrackedRidesFeatures)
                    {
                        // Recordings are loaded one at a time; missing ones and those with no
                        // positions are skipped before conversion to GeoJSON.
                        var recording = await rideRecordingRepository.Get(trackedRideFeatureID);
                        if (recording != null && recording.PositionDetails != null && recording.PositionDetails.Any())
                        {
                            userTrackedRides.Add(recording.ToGeoJson());
                        }
                    }
                }
            }
            return userTrackedRides;
        }

        private void StartGGSpinnerAnimation()
        {
            // Null is passed as the event args.
            OnStartGroundGuidanceSpinnerAnimation?.Invoke(this, null);
        }
        
        private void StopGGSpinnerAnimation()
        {
            OnStopGroundGuidanceSpinnerAnimation?.Invoke(this, null);
        }

        private string GetVehicleTypeForRouting(AppSku rideType)
        {
            // Every ride type routes with the OHM class name except SKIOPathway, which uses the
            // Snow profile.
            var vehicleType = TrailSystemVehicleClass.OHM.ToString();
            if (rideType == AppSku.SKIOPathway) { vehicleType = "Snow"; }
            return vehicleType;
        }
    }
}
