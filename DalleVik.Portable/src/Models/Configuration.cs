/*
 * Holds the app's persisted user settings as one object that a JSON serializer writes and reads,
 * and tells bound UI about each change. A real change to a property sets IsChanged and raises
 * PropertyChanged with the property's name. The older properties do this inline, and the later
 * ones do it through the generic Set helper. The constructor builds the two base map layers and a
 * blank server environment, then calls Initialize to apply the map and buddy-tracking defaults.
 * Reset reruns those defaults and also clears sync times and the chosen ride type. Handlers are
 * added to and removed from PropertyChanged with a compare-and-swap retry loop, so concurrent
 * subscriptions are not lost.
 */
using Newtonsoft.Json;
using Splat;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace DalleVik.Portable.Models
{
	/// <summary>
    /// Configuration
	/// allows us to persist our configuration object to json text file
	/// </summary>
    public class Configuration : ModelBase, IEnableLogger, INotifyPropertyChanged
    {
        /// <summary>
        /// Set default center for map collectors, vehicles, events...
        /// This is a point that we know is within the Continental US border
        /// </summary>
        private const double UsCenterLongitude = -94.0;
        /// <summary>
        /// Together with the longitude above, this is the point Initialize uses as the default map
        /// center.
        /// </summary>
        private const double UsCenterLatitude = 39.8356413;
        /// <summary>
        /// The default zoom Initialize applies. It is a float to match LastMapZoomLevel.
        /// </summary>
        private const float UsZoom = 2.9f;

        /// <summary>
        /// How long a group rider may send nothing before showing as disconnected, unless the remote app config says otherwise.
        /// </summary>
        public const int DefaultGroupRideMaxInactivePeriodSeconds = 300;

        /// <summary>
        /// Static backing field, so one log path is shared by every Configuration instance rather
        /// than held per object.
        /// </summary>
        static string _logFileSpec;

        /// <summary>
        /// This is static so IGuiSettingsService SPanel can know about this, and can respond to categorized log events
        /// </summary>
        [JsonIgnore]
        public static string LogFileSpec { get { return _logFileSpec; } set { _logFileSpec = value; } }

        /// <summary>
        /// There is no setter and the getter returns Warn every time, so the level cannot be
        /// changed through configuration.
        /// </summary>
        public static LogLevel LogLevel { get { return LogLevel.Warn; } }


        /// <summary>
        /// BaseLayers and ServerEnvironment are assigned before Initialize runs. Every one of these
        /// assignments goes through a setter that sets IsChanged, so a newly built object starts
        /// out marked as changed.
        /// </summary>
        public Configuration() {
            // The map's base layers: the base and satellite styles of this SKU and environment; the first is the default.
            var styles = new MapboxConfiguration(AppConfig.AppSku, AppConfig.Environment);
            BaseLayers = new ObservableCollection<BaseLayer> {
                new BaseLayer { Name = "Map", Path = styles.MapboxBaseStyleId },
                new BaseLayer { Name = "Satellite", Path = styles.MapboxSatelliteStyleId } };
            // Gives a fresh object a non-null ServerEnvironment before any saved settings are
            // loaded.
            ServerEnvironment = new ServerEnvironmentInfo();
            // Only the members Initialize touches get defaults here. The rest keep their field
            // initializers: zero, false, null, or the true and ORV values set on some fields
            // further down.
            Initialize();
        }


		#region persisted members
        /// <summary>
        /// Backing fields for properties declared further down. In this class they are written only
        /// through those setters, so every real change reaches IsChanged.
        /// </summary>
        bool _offlineMapDownloadOverWiFiOnly;
        GeoCoordinate _lastMapCenterCoordinate;
        float _lastMapZoomLevel;
        bool _lastFollowMode;
        bool _lastCourseUpMode;
        bool _buddyTrackingOn;
        bool _buddyTrackShowMeToNonBuddies;

        /// <summary>
        /// Read from AppConfig on every get and excluded from the JSON, so it is never saved or
        /// restored.
        /// </summary>
        [JsonIgnore]
        public string AppDisplayName { get { return AppConfig.AppDisplayName; } }


        /// <summary>
        /// Collection of selectable environemnts
        /// </summary>
        ObservableCollection<ServerEnvironmentInfo> _serverEnvironmentInfos;
        /// <summary>
        /// The setter compares collection references. Replacing the collection marks a change, but
        /// adding or removing items inside it does not set IsChanged.
        /// </summary>
        public ObservableCollection<ServerEnvironmentInfo> ServerEnvironmentInfos { get { return _serverEnvironmentInfos; } set { if (this._serverEnvironmentInfos != value) { _serverEnvironmentInfos = value; IsChanged = true; OnPropertyChanged("ServerEnvironmentInfos"); }}}

        /// <summary>
        /// Currently selected environment from among the collection of set of ServerEnvironmentInfos
        /// </summary>
        ServerEnvironmentInfo _serverEnvironment;
        /// <summary>
        /// A change is detected with the != operator on the instance. Edits to the current
        /// instance's own members do not pass through this setter and do not set IsChanged.
        /// </summary>
        public ServerEnvironmentInfo ServerEnvironment { get { return _serverEnvironment; } set { if (this._serverEnvironment != value) { _serverEnvironment = value; IsChanged = true; OnPropertyChanged("ServerEnvironment"); }}}


        ObservableCollection<BaseLayer> _baseLayers;
        /// <summary>
        /// The constructor has already filled this list with the two defaults. Replace makes the
        /// deserializer swap in the saved list instead of appending to the existing one, so loading
        /// the JSON does not give four layers.
        /// </summary>
        [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public ObservableCollection<BaseLayer> BaseLayers { get { return _baseLayers; } set { if (this._baseLayers != value) { _baseLayers = value; IsChanged = true; OnPropertyChanged("BaseLayers"); }}}


		/// <summary>
        /// Historical note:
        /// Preferential change of units should be igloo-side setting. 
        /// Probably shouldn't to let WinMo mobile settings control measurement units in a home secure perimeter wireless environment
        /// But for simplicity of single source management, allow WinMO global regional use metric
		/// </summary>
		bool _useMetricUnits;
        public bool UseMetricUnits
        {
            get { return _useMetricUnits; }
            // Assigning the value already held does nothing: no IsChanged and no event.
            set { if (this._useMetricUnits != value) { _useMetricUnits = value; IsChanged = true; OnPropertyChanged("UseMetricUnits"); }}
        }


		/// <summary>
        /// Current selected vehicle Guid
        /// </summary>
        Guid? _selectedVehicleGuid;
        /// <summary>
        /// Null means no vehicle is selected. Initialize, and so also Reset, sets it back to null.
        /// </summary>
        public Guid? SelectedVehicleGuid
        {
            get { return _selectedVehicleGuid; }
            set { if (this._selectedVehicleGuid != value) { _selectedVehicleGuid = value; IsChanged = true; OnPropertyChanged("SelectedVehicleGuid"); } }
        }


        /// <summary>
        /// Each device generates and stores its own unique Guid
        /// </summary>
        Guid _deviceGuid;
        /// <summary>
        /// Neither Initialize nor Reset touches this, so a reset keeps the device's id. A new
        /// object holds Guid.Empty until something assigns one.
        /// </summary>
        public Guid DeviceGuid
        {
            get { return _deviceGuid; }
            set { if (this._deviceGuid != value) { _deviceGuid = value; IsChanged = true; OnPropertyChanged("DeviceGuid"); } }
        }
        /// <summary>
        /// Initialize sets this to true.
        /// </summary>
        public bool OfflineMapDownloadOverWiFiOnly { get { return _offlineMapDownloadOverWiFiOnly; } set { if (this._offlineMapDownloadOverWiFiOnly != value) { _offlineMapDownloadOverWiFiOnly = value; IsChanged = true; OnPropertyChanged("OfflineMapDownloadOverWiFiOnly"); } } }

        /// <summary>
        /// Unlike its neighbours, this setter has no equality check. Every assignment, even of the
        /// same coordinate, sets IsChanged and raises PropertyChanged.
        /// </summary>
        public GeoCoordinate LastMapCenterCoordinate { get { return _lastMapCenterCoordinate; } set { _lastMapCenterCoordinate = value; IsChanged = true; OnPropertyChanged("LastMapCenterCoordinate"); } }

        /// <summary>
        /// The float comparison is exact, so even a tiny zoom difference, such as 2.9 against
        /// 2.9000001, counts as a change.
        /// </summary>
        public float LastMapZoomLevel { get { return _lastMapZoomLevel; } set { if (this._lastMapZoomLevel != value) { _lastMapZoomLevel = value; IsChanged = true; OnPropertyChanged("LastMapZoomLevel"); } } }

        /// <summary>
        /// Initialize turns follow mode on and course-up mode off.
        /// </summary>
        public bool LastFollowMode { get { return _lastFollowMode; } set { if (this._lastFollowMode != value) { _lastFollowMode = value; IsChanged = true; OnPropertyChanged("LastFollowMode"); } } }

        public bool LastCourseUpMode { get { return _lastCourseUpMode; } set { if (this._lastCourseUpMode != value) { _lastCourseUpMode = value; IsChanged = true; OnPropertyChanged("LastCourseUpMode"); } } }

        /// <summary>
        /// Initialize turns buddy tracking off but sets BuddyTrackShowMeToNonBuddies to true.
        /// </summary>
        public bool BuddyTrackingOn { get { return _buddyTrackingOn; } set { if (this._buddyTrackingOn != value) { _buddyTrackingOn = value; IsChanged = true; OnPropertyChanged("BuddyTrackingOn"); } } }

        bool _hasSeenWinchControlWarning;
        public bool HasSeenWinchControlWarning { get { return _hasSeenWinchControlWarning; } set { if (this._hasSeenWinchControlWarning != value) { _hasSeenWinchControlWarning = value; IsChanged = true; OnPropertyChanged("HasSeenWinchControlWarning"); } } }

        public bool BuddyTrackShowMeToNonBuddies { get { return _buddyTrackShowMeToNonBuddies; } set { if (this._buddyTrackShowMeToNonBuddies != value) { _buddyTrackShowMeToNonBuddies = value; IsChanged = true; OnPropertyChanged("BuddyTrackShowMeToNonBuddies"); } } }


        /// <summary>
        /// Null until assigned. Neither Initialize nor Reset clears it.
        /// </summary>
        DateTime? _trailSystemsLastUpdated;
        public DateTime? TrailSystemsLastUpdated
        {
            get { return _trailSystemsLastUpdated; }
            set { if (this._trailSystemsLastUpdated != value) { _trailSystemsLastUpdated = value; IsChanged = true; OnPropertyChanged("TrailSystemsLastUpdated"); } }
        }


        bool _snappingToTrailsEnabled;
        public bool SnappingToTrailsEnabled { get { return _snappingToTrailsEnabled; } set { if (this._snappingToTrailsEnabled != value) { _snappingToTrailsEnabled = value; IsChanged = true; OnPropertyChanged("SnappingToTrailsEnabled"); } } }

        bool _snappingToRidesEnabled;
        public bool SnappingToRidesEnabled { get { return _snappingToRidesEnabled; } set { if (this._snappingToRidesEnabled != value) { _snappingToRidesEnabled = value; IsChanged = true; OnPropertyChanged("SnappingToRidesEnabled"); } } }

        bool _isHelpActivated;
        public bool IsHelpActivated { get { return _isHelpActivated; } set { if (this._isHelpActivated != value) { _isHelpActivated = value; IsChanged = true; OnPropertyChanged("IsHelpActivated"); } } }

        bool _isImprovedGpsFilteringOn;
        public bool IsImprovedGpsFilteringOn { get { return _isImprovedGpsFilteringOn; } set { if (this._isImprovedGpsFilteringOn != value) { _isImprovedGpsFilteringOn = value; IsChanged = true; OnPropertyChanged("IsImprovedGpsFilteringOn"); } } }

        /// <summary>
        /// Nothing in this class gives this or the duplicate minimum below a starting value, so
        /// both are 0 on a new object until loaded or set.
        /// </summary>
        double _improvedGpsFilteringMinimumMovementThresholdInMeters;
        public double ImprovedGpsFilteringMinimumMovementThresholdInMeters { get { return _improvedGpsFilteringMinimumMovementThresholdInMeters; } set { if (this._improvedGpsFilteringMinimumMovementThresholdInMeters != value) { _improvedGpsFilteringMinimumMovementThresholdInMeters = value; IsChanged = true; OnPropertyChanged("ImprovedGpsFilteringMinimumMovementThresholdInMeters"); } } }

        int _improvedGpsFilteringDuplicateLocationMinimum;
        public int ImprovedGpsFilteringDuplicateLocationMinimum { get { return _improvedGpsFilteringDuplicateLocationMinimum; } set { if (this._improvedGpsFilteringDuplicateLocationMinimum != value) { _improvedGpsFilteringDuplicateLocationMinimum = value; IsChanged = true; OnPropertyChanged("ImprovedGpsFilteringDuplicateLocationMinimum"); } } }

        /// <summary>
        /// Starts as an empty dictionary rather than null. Adding or updating entries in place
        /// bypasses the setter and does not set IsChanged.
        /// </summary>
        Dictionary<string, DateTime> _lastSynchronizedIndividual = new Dictionary<string, DateTime>();
        /// <summary>
        /// The last sync time of each synchronized type, by the type's full name.
        /// </summary>
        public Dictionary<string, DateTime> LastSynchronizedIndividual { get { return _lastSynchronizedIndividual; } set { if (this._lastSynchronizedIndividual != value) { _lastSynchronizedIndividual = value; IsChanged = true; OnPropertyChanged("LastSynchronizedIndividual"); } } }

        /// <summary>
        /// Reset sets this to AppSku.NONE and HasSelectedRideType to false. Initialize leaves both
        /// alone.
        /// </summary>
        AppSku _currentRideType;
        public AppSku CurrentRideType { get { return _currentRideType; } set { if (this._currentRideType != value) { _currentRideType = value; IsChanged = true; OnPropertyChanged("CurrentRideType"); } } }

        bool _hasSelectedRideType;
        public bool HasSelectedRideType { get { return _hasSelectedRideType; } set { if (this._hasSelectedRideType != value) { _hasSelectedRideType = value; IsChanged = true; OnPropertyChanged("HasSelectedRideType"); } } }

        DateTime _currentRideTypeLastModifiedDate;
        public DateTime CurrentRideTypeLastModifiedDate { get { return _currentRideTypeLastModifiedDate; } set { if (this._currentRideTypeLastModifiedDate != value) { _currentRideTypeLastModifiedDate = value; IsChanged = true; OnPropertyChanged("CurrentRideTypeLastModifiedDate"); } } }

        /// <summary>
        /// CallerMemberName fills name with the calling property's name, so the Eula setter raises
        /// "Eula" without a literal. EqualityComparer&lt;T&gt;.Default uses the type's Equals. For
        /// List&lt;int&gt; that compares references, so a new list holding the same numbers 1, 2
        /// still counts as a change and sets IsChanged.
        /// </summary>
        void Set<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string name = null) { if (EqualityComparer<T>.Default.Equals(field, value)) return; field = value; IsChanged = true; OnPropertyChanged(name); }

        Eula _eula;
        public Eula Eula { get => _eula; set => Set(ref _eula, value); }
        /// <summary>
        /// Starts as an empty list. Adding to it in place does not pass through Set and does not
        /// set IsChanged.
        /// </summary>
        List<int> _viewedTutorials = new List<int>();
        public List<int> ViewedTutorials { get => _viewedTutorials; set => Set(ref _viewedTutorials, value); }
        FeedbackPromptConfiguration _feedbackPromptConfiguration;
        public FeedbackPromptConfiguration FeedbackPromptConfiguration { get => _feedbackPromptConfiguration; set => Set(ref _feedbackPromptConfiguration, value); }
        bool _hasBeenShownRoutingDisclaimer;
        public bool HasBeenShownRoutingDisclaimer { get => _hasBeenShownRoutingDisclaimer; set => Set(ref _hasBeenShownRoutingDisclaimer, value); }
        System.Globalization.CultureInfo _secondaryAppLanguage;
        public System.Globalization.CultureInfo SecondaryAppLanguage { get => _secondaryAppLanguage; set => Set(ref _secondaryAppLanguage, value); }
        /// <summary>
        /// Starts true on a new object. Initialize and Reset do not change it.
        /// </summary>
        bool _shouldPromptForIosRideTrackingIssue = true;
        public bool ShouldPromptForIosRideTrackingIssue { get => _shouldPromptForIosRideTrackingIssue; set => Set(ref _shouldPromptForIosRideTrackingIssue, value); }
        /// <summary>
        /// A constant, so it is not part of the saved settings. Nothing in this class copies it
        /// into TrackerMaxInactivityPeriodInMinutes, which starts at 0.
        /// </summary>
        public const int DefaultTrackerMaxInactivityPeriodInMinutes = 30;
        double _appForegroundTimeSeconds;
        public double AppForegroundTimeSeconds { get => _appForegroundTimeSeconds; set => Set(ref _appForegroundTimeSeconds, value); }
        int _trackerMaxInactivityPeriodInMinutes;
        public int TrackerMaxInactivityPeriodInMinutes { get => _trackerMaxInactivityPeriodInMinutes; set => Set(ref _trackerMaxInactivityPeriodInMinutes, value); }
        int _tripFeedbackPromptDurationMinutes;
        public int TripFeedbackPromptDurationMinutes { get => _tripFeedbackPromptDurationMinutes; set => Set(ref _tripFeedbackPromptDurationMinutes, value); }
        int _vehicleLocationPollingSeconds;
        public int VehicleLocationPollingSeconds { get => _vehicleLocationPollingSeconds; set => Set(ref _vehicleLocationPollingSeconds, value); }
        int _vehicleLocationAlertPollingSeconds;
        public int VehicleLocationAlertPollingSeconds { get => _vehicleLocationAlertPollingSeconds; set => Set(ref _vehicleLocationAlertPollingSeconds, value); }
        double _trailConditionDefaultReportLifespanInHours;
        public double TrailConditionDefaultReportLifespanInHours { get => _trailConditionDefaultReportLifespanInHours; set => Set(ref _trailConditionDefaultReportLifespanInHours, value); }
        double _selectedSnowTimeWindow;
        public double SelectedSnowTimeWindow { get => _selectedSnowTimeWindow; set => Set(ref _selectedSnowTimeWindow, value); }
        DateTime _pointOfInterestLastUpdatedDate;
        public DateTime PointOfInterestLastUpdatedDate { get => _pointOfInterestLastUpdatedDate; set => Set(ref _pointOfInterestLastUpdatedDate, value); }
        /// <summary>
        /// This and the three visibility flags below start true. Initialize and Reset leave them
        /// unchanged.
        /// </summary>
        bool _trailsAreVisible = true;
        public bool TrailsAreVisible { get => _trailsAreVisible; set => Set(ref _trailsAreVisible, value); }
        /// <summary>
        /// ORV is the starting vehicle class until a saved or chosen value replaces it.
        /// </summary>
        TrailSystem.TrailSystemVehicleClass _selectedTrailVehicleClass = TrailSystem.TrailSystemVehicleClass.ORV;
        public TrailSystem.TrailSystemVehicleClass SelectedTrailVehicleClass { get => _selectedTrailVehicleClass; set => Set(ref _selectedTrailVehicleClass, value); }
        bool _isSatelliteLayerEnabled;
        public bool IsSatelliteLayerEnabled { get => _isSatelliteLayerEnabled; set => Set(ref _isSatelliteLayerEnabled, value); }
        bool _designatedPavedVisible = true;
        public bool DesignatedPavedVisible { get => _designatedPavedVisible; set => Set(ref _designatedPavedVisible, value); }
        bool _designatedUnpavedVisible = true;
        public bool DesignatedUnpavedVisible { get => _designatedUnpavedVisible; set => Set(ref _designatedUnpavedVisible, value); }
        bool _unmaintainedVisible = true;
        public bool UnmaintainedVisible { get => _unmaintainedVisible; set => Set(ref _unmaintainedVisible, value); }
        bool _isTrackerOn;
        public bool IsTrackerOn { get => _isTrackerOn; set => Set(ref _isTrackerOn, value); }
        bool _redirectOnAppLaunch;
        public bool RedirectOnAppLaunch { get => _redirectOnAppLaunch; set => Set(ref _redirectOnAppLaunch, value); }
        /// <summary>
        /// The whole group object is stored inside the configuration. Set compares it with its
        /// Equals, which is a reference comparison unless the type overrides it.
        /// </summary>
        GroupRide.Group _activeGroup;
        public GroupRide.Group ActiveGroup { get => _activeGroup; set => Set(ref _activeGroup, value); }
        Guid? _pendingTrackerInviteCode;
        public Guid? PendingTrackerInviteCode { get => _pendingTrackerInviteCode; set => Set(ref _pendingTrackerInviteCode, value); }
        Guid? _pendingTrackerGroupToJoin;
        public Guid? PendingTrackerGroupToJoin { get => _pendingTrackerGroupToJoin; set => Set(ref _pendingTrackerGroupToJoin, value); }
        DateTime? _sessionLastStartedTimeStamp;
        public DateTime? SessionLastStartedTimeStamp { get => _sessionLastStartedTimeStamp; set => Set(ref _sessionLastStartedTimeStamp, value); }


        /// <summary>
        /// Builds a new Uri on every read by putting the https scheme in front of the domain name
        /// from AppConfig. Nothing is stored in this object.
        /// </summary>
        public Uri Auth0BaseAddress => new Uri("https://" + AppConfig.Auth0DomainName);

        /// <summary>
        /// What token we use to explicitly tell Auth0 the URI to use in its redirect back after its done
        /// and how we terminate any lingering Auth0 browser SSO cookies
        /// </summary>
        public Uri Auth0Logout
        {
            get {
                return AppConfig.Auth0Logout;
            }
        }


        /// <summary>
        /// Assigns through the property setters, so each changed value sets IsChanged and raises
        /// PropertyChanged. Members not listed here, such as DeviceGuid and the visibility flags,
        /// keep whatever they held.
        /// </summary>
        public void Initialize()
        {
			LastMapCenterCoordinate = new GeoCoordinate(UsCenterLatitude, UsCenterLongitude);
            LastMapZoomLevel = UsZoom;
            LastFollowMode = true;
            LastCourseUpMode = false;
            OfflineMapDownloadOverWiFiOnly = true;
            SelectedVehicleGuid = null;
            BuddyTrackingOn = false;
            BuddyTrackShowMeToNonBuddies = true;
        }

        /// <summary>
        /// Back to a fresh install's settings: Initialize's defaults, no sync dates, no chosen ride type.
        /// </summary>
        public void Reset()
        {
            // Initialize runs first, then the extras. The sync times get a new empty dictionary
            // rather than being emptied in place, so the setter sees a different reference and
            // sets IsChanged.
            Initialize();
            LastSynchronizedIndividual = new Dictionary<string, DateTime>();
            CurrentRideType = AppSku.NONE;
            HasSelectedRideType = false;
        }
		#endregion persisted members


        #region NotifyPropertyChanged boilerplate

        /// <summary>
        /// Keeps the subscriber list out of serialized output. The custom add and remove accessors
        /// below write this field directly.
        /// </summary>
        [NonSerialized]
        PropertyChangedEventHandler propertyChanged;
        /// <summary>
        /// Custom accessors keep the handler list in propertyChanged, which is the field
        /// OnPropertyChanged reads.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                var headHandler = this.propertyChanged;
                PropertyChangedEventHandler newHandler;
                PropertyChangedEventHandler currHandler;
                // The loop combines the new handler into the list read last and publishes it only
                // if the field still holds that list. CompareExchange returns what it found. If
                // that is not currHandler, another thread changed the list, so the loop rebuilds
                // from the newer one. For example, if A and B are added at once, one swap fails,
                // rereads the list, and the end result holds both.
                do
                {
                    currHandler = headHandler;
                    newHandler = (PropertyChangedEventHandler)Delegate.Combine(currHandler, value);
                    headHandler = System.Threading.Interlocked.CompareExchange(ref this.propertyChanged, newHandler, currHandler);
                } while (headHandler != currHandler);
            }
            remove
            {
                var headHandler = this.propertyChanged;
                PropertyChangedEventHandler newHandler;
                PropertyChangedEventHandler currHandler;
                // Same retry loop as add. Delegate.Remove returns the list unchanged when the
                // handler is not in it, and null once the last handler is gone.
                do
                {
                    currHandler = headHandler;
                    newHandler = (PropertyChangedEventHandler)Delegate.Remove(currHandler, value);
                    headHandler = System.Threading.Interlocked.CompareExchange(ref this.propertyChanged, newHandler, currHandler);
                } while (headHandler != currHandler);
            }
        }

        /// <summary>
        /// Every setter in this class routes through here, and being virtual, a subclass can
        /// override how notifications go out.
        /// </summary>
        public virtual void OnPropertyChanged(string propertyName)
        {
            // The handler list is copied to a local first, so a handler removed on another thread
            // between the check and the call cannot leave a null to invoke.
            var eh = this.propertyChanged;
            if (eh != null)
            {
                // Handlers run synchronously on the thread that set the property, before the
                // setter returns.
                eh(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion NotifyPropertyChanged boilerplate


	}
}
