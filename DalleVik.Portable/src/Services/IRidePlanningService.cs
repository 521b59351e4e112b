/*
 * Ride planning contract for building one in-progress PlannedRide. The alias binds that name to
 * the V2 model and not to the DalleVik.Portable.Models class of the same name. It extends
 * INotifyPropertyChanged so bindings can follow the mode flags, the undo and redo button
 * visibility and the help text. Separate events cover the ground guidance spinner, tracked-ride
 * feature requests and colour changes. Its commands edit stops and control points, switch snapping
 * options and ask ground guidance for routes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using DalleVik.Portable.Map;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.V2;
using DalleVik.Portable.Models.V2.PlannedRides;
using DalleVik.Portable.PageModels;
using static DalleVik.Portable.TrailSystem;
using PlannedRide = DalleVik.Portable.Models.V2.PlannedRide;

namespace DalleVik.Portable.Services
{
    /// <summary>
    /// Ride planning service interface
    /// </summary>
    public interface IRidePlanningService : INotifyPropertyChanged
    {
        /// <summary>
        /// The planned ride currently being built, if we're in ride planning mode.
        /// </summary>
        PlannedRide InProgressPlannedRide { get; set; }
        /// <summary>
        /// This is a non-generic System.Collections.Queue, so its items come out as object and
        /// readers must cast them.
        /// </summary>
        Queue PlannedRideOperations { get; }
        bool ShowUndoButton { get; }
        bool ShowRedoButton { get; }
        AppSku RideType { get; }
        PlannedRideFeature Anchor2Point { get; }
        PlannedRideFeature Anchor1Point { get; }
        PlannedRideFeature CurrentPointOnPlannedRide { get; set; }
        /// <summary>
        /// Nullable; both start methods also take an optional vehicle class that defaults to null.
        /// </summary>
        TrailSystemVehicleClass? SelectedVehicleClass { get; set; }
        List<TrailSystemVehicleClass> SelectedDesignatedTrailTypes { get; set; }
        EntityColor? SelectedPlannedRideColor { get; set; }
        string HelpMessageText { get; }
        bool IsHelpMessageBoxOkayButtonVisible { get; }
        bool IsInRidePlanningMode { get; }
        bool IsInControlPointAdjustmentMode { get; set; }
        bool IsInAdhocAdjustmentMode { get; set; }
        bool IsInAnyAdjustmentMode { get; }

        void CleanUp();
        Task<bool> IsSnapToTrailEnabled();
        Task<bool> IsSnapToRidesEnabled();
        Task StartRidePlanningMode(TrailSystemVehicleClass? selectedVehicleClass = null);
        /// <summary>
        /// Returns void, unlike StartRidePlanningMode, so callers cannot await its completion.
        /// </summary>
        void StartEditRidePlanningMode(PlannedRide plannedRide, TrailSystemVehicleClass? selectedVehicleClass = null);
        Task Save();
        void LeaveRidePlanningMode();
        void AddStopToPlannedRide(PlannedRideFeature waypointToAdd, IEnumerable<PlannedRideFeature> routeSegments);
        void AddControlPointToPlannedRide(ILatLon position, PlannedRideFeature feature, bool convertToWapoint);
        void UpdateVehicleTypeAndTrailTypesForRouting();
        /// <summary>
        /// Returns a bool; controlPointFeature and segmentId are optional and default to null.
        /// </summary>
        bool TurnOnControlPointMode(ILatLon position, PlannedRideFeature controlPointFeature = null, string segmentId = null);
        Task ShowStraightSegmentsOnMap(ILatLon markerPosition);
        void CancelControlPointAdjustment();
        Task SetSnapToTrails(bool isEnable);
        Task SetSnapToTrackedRides(bool isEnable);
        Task<bool> IsGroundGuidanceOn();
        Task<ModelWithLocation> LoadModelForStop(string id, string modelType);
        /// <summary>
        /// occurrence is an int that defaults to 1 when omitted.
        /// </summary>
        Task DeleteWaypoint(PlannedRideFeature waypointToDelete, int occurrence = 1);
        Task DeleteControlPoint(PlannedRideFeature currentPointOnPlannedRide);
        int GetNextStopNumber();
        double GetTotalDistanceOfSegments(PlannedRideFeature currentWaypoint);
        /// <summary>
        /// Both distance methods return a double; this one works from RouteStopViewModel items and
        /// not from a single feature.
        /// </summary>
        double CalculateTotalDistanceOfRoute(IEnumerable<RouteStopViewModel> waypoints);

        event EventHandler<TrackedRideFeaturesEventArgs> OnUserTrackedRideFeaturesRequested;
        event EventHandler OnStartGroundGuidanceSpinnerAnimation;
        event EventHandler OnStopGroundGuidanceSpinnerAnimation;
        /// <summary>
        /// Only the stop side of the spinner has a callable method here; no matching start method
        /// is declared.
        /// </summary>
        void StopGroundGuidanceSpinnerAnimation();

        event EventHandler<EntityColor> OnPlannedRideChangedColor;

        void UpdateInProgressPlannedRideColor(EntityColor entityColor);

        /// <summary>
        /// Takes the same ILatLon segment pairs as IRoutingServiceClient.GetRoute, but no vehicle
        /// type, trail types or tuning values.
        /// </summary>
        Task<IEnumerable<RoutingResult>> GetRouteFromGroundGuidance(IEnumerable<Tuple<ILatLon, ILatLon>> lineSegmentPoints);
        PlannedRideFeature GetClosestFeaturePoint(PlannedRide plannedRide, ILatLon tappedPos);
        Task ChangeStopIndex(int originalIndex, int newIndex);
        bool MigratePlannedRideToV2StructureIfNeeded(PlannedRide plannedRide);
        void ClearRouteSegmentPreview();
        Task<bool> ShouldCallGroundGuidance();
        void CancelPendingRoutingRequests();
    }
}
