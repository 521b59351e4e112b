using System;
using System.Threading;
using Newtonsoft.Json;
using DalleVik.Portable.Converters;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;

namespace DalleVik.Portable
{
    public enum OrientationChangeMessageType
    {
        ChangeStarted,
        ChangeFinished
    }

    public enum ProfileInputCellType
    {
        ColorGrid,
        ReadOnly,
        ReadOnlyWithChevron,
        Switch,
        TextInput,
        Picker
    }

    public enum SearchResultType
    {
        Undefined,
        Area,
        Collection,
        Dealer,
        Geography,
        Location,
        PlannedRide,
        Poi,
        PublicWaypoint,
        Sponsor,
        TrackedRide,
        TrailSystem,
        Waypoint
    }

    public enum SearchBarStyle
    {
        Default,
        Minimal,
        Prominent
    }

    /// <summary>
    /// Defines the types of setting location marker directions that the map can receive.
    /// </summary>
    public enum SetLocationMarkerType
    {
        DefaultMarker,
        FeedbackMarker,
        WaypointMarker,
        ConditionMarkerUnknown,
        ConditionMarkerGood,
        ConditionMarkerOkay,
        ConditionMarkerPoor,
        RidePlanningControlPoint,
        Start
    }

    /// <summary>
    /// Defines the types of setting location marker messages that the map can receive.
    /// </summary>
    public enum SetLocationMarkerMessageType
    {
        Animate,
        Hide,
        HideWithAnimation,
        Reset,
        SetImageAndShow,
        Show,
        ChangeColor
    }

    /// <summary>
    /// Tolerant converter is used so unknown server values can still be read.
    /// </summary>
    [JsonConverter(typeof(TolerantEnumConverter))]
    public enum RidingCondition
    {
        Poor,
        Okay,
        Good,
        NotAvailable
    }

    /// <summary>
    /// Selects which feedback popup follows a condition or abuse report.
    /// </summary>
    public enum RidingConditonsFeedbackPopupType
    {
        ReportSubmitSuccess,
        AbuseSubmitSuccess,
        AbuseSubmitError,
        Freeform
    }

    /// <summary>
    /// Defines the possible states for a given Lazy instantiation
    /// </summary>
    public enum LazyInitializeState
    {
        Uninitialized,
        Initializing,
        Initialized,
        /// <summary>
        /// Initialized with error.  This occurs when an exceptions is thrown in the Initialize(CancellationTokenSource tokenSource) method.
        /// </summary>
        InitializedWithError
    }
    
    /// <summary>
    /// Tolerant converter is used so unexpected status strings can still be read.
    /// </summary>
    [JsonConverter(typeof(TolerantEnumConverter))]
    public enum NotificationStatus
    {
        Unknown,
        New,
        Read,
        Dismissed,
    }
}
