/*
 * Models one recorded ride as a list of timestamped ride events (start, stop, pause, resume,
 * extend), from which start time, stop time, paused time and active time are computed on each
 * read. Most setters return early when the value is unchanged; otherwise they set IsChanged and
 * raise PropertyChanged, sometimes for the computed properties that depend on them too. Callers
 * append events through AddRideEvent, which raises no notifications, so RaiseRidePropertyChanges
 * bumps a private counter whose setter announces the duration and distance changes. The class also
 * builds share requests, map bounds, GeoJSON and default file names from the same state.
 */
namespace DalleVik.Portable.Models {
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Diagnostics;
  using System.Linq;
  using Newtonsoft.Json;
  using Splat;

  public class RideRecording : ModelWithLocation, IShareableModel, IEnableLogger, INotifyPropertyChanged, Synchronizer2.ISynchronizable, Ivi.IIviSynchronizable, IModelWithSnapshot {
    /// <summary>
    /// Shares exactly one item, this ride's Guid typed as a tracked ride, and uses Name as both the
    /// title and the public display title.
    /// </summary>
    public ShareRequest ToShareRequest() => new ShareRequest
    {
        Channel = Services.Share.ExternalShareService.Channel,
        Campaign = Services.Share.ExternalShareService.Sharingv1,
        Tags = Services.Share.ExternalShareService.StandardTags,
        Title = Name,
        PublicDisplayTitle = Name,
        SharedItems = new[] { new ShareItem { Id = Guid, Type = EntityType.TrackedRide } }
    };

    /// <summary>
    /// Events go through the private setter, so the list is never null for StartTime, StopTime and
    /// PausedLengthTime. AppVersion becomes Version and BuildNumber joined by a hyphen, for example
    /// "2.1-345".
    /// </summary>
    public RideRecording ()
    {
      this.RideEventTimestamps = new List<Tuple<RideEvent, DateTime>> ();
      this.recoveredPositionFiles = new List<string> ();
      this.AppSku = AppConfig.AppSku;
      this.AppVersion = AppConfig.Version + "-" + AppConfig.BuildNumber;
    }

    [DebuggerBrowsable (DebuggerBrowsableState.Never)]
    private AppSku appSku;
    public AppSku AppSku {
      get { return this.appSku; }
      set {
        // Equal values return before IsChanged is touched, so reassigning the same value never
        // marks the ride dirty or raises an event.
        if (this.appSku == value) {
          return;
        }

        this.appSku = value;
        IsChanged = true;
        this.OnPropertyChanged ("AppSku");
      }
    }

    [DebuggerBrowsable (DebuggerBrowsableState.Never)]
    private string appVersion;
    public string AppVersion {
      get { return this.appVersion; }
      set {
        if (string.Equals (appVersion, value, StringComparison.Ordinal)) {
          return;
        }

        this.appVersion = value;
        IsChanged = true;
        this.OnPropertyChanged ("AppVersion");
      }
    }

    [DebuggerBrowsable (DebuggerBrowsableState.Never)]
    private string description;
    public string Description {
      get { return this.description; }
      set {
        if (string.Equals (description, value, StringComparison.Ordinal)) {
          return;
        }

        this.description = value;
        IsChanged = true;
        this.OnPropertyChanged ("Description");
      }
    }


    private DeviceType deviceType;
    public DeviceType DeviceType {
      get { return this.deviceType; }
      set {
        if (deviceType == value) {
          return;
        }

        this.deviceType = value;
        IsChanged = true;
        this.OnPropertyChanged ("DeviceType");
      }
    }

    [DebuggerBrowsable (DebuggerBrowsableState.Never)]
    private string name;
    public string Name {
      get { return this.name; }
      set {
        if (string.Equals (name, value, StringComparison.Ordinal)) {
          return;
        }

        this.name = value;
        IsChanged = true;
        // Besides Name, this also notifies StartTime and ActiveLengthTime listeners.
        this.OnPropertyChanged ("StartTime");
        this.OnPropertyChanged ("ActiveLengthTime");
        this.OnPropertyChanged ("Name");
      }
    }

    [DebuggerBrowsable (DebuggerBrowsableState.Never)]
    private Guid userGuid;
    public Guid UserGuid {
      get { return this.userGuid; }
      set {
        if (this.userGuid == value) {
          return;
        }

        this.userGuid = value;
        IsChanged = true;
        this.OnPropertyChanged ("UserGuid");
      }
    }

    [DebuggerBrowsable (DebuggerBrowsableState.Never)]
    private Guid? vehicleGuid;
    public Guid? VehicleGuid {
      get { return this.vehicleGuid; }
      set {
        // The static object.Equals compares the boxed nullable values: two nulls are equal, and
        // two Guids compare by value.
        if (Equals (this.vehicleGuid, value)) {
          return;
        }

        this.vehicleGuid = value;
        IsChanged = true;
        this.OnPropertyChanged ("VehicleGuid");
      }
    }

    /// <summary>
    /// Unlike the properties above, Vin neither sets IsChanged nor raises PropertyChanged.
    /// </summary>
    public string Vin { get; set; }

    [JsonIgnore]
    public DateTime StartTime {
      get {
        // With no events this returns DateTime's default value rather than the current time.
        if (this.RideEventTimestamps.Count == 0) {
          return new DateTime ();
        }

        // Only the first Start event counts. If events exist but none is Start, a warning is
        // logged and the current time is returned, so durations are measured from now.
        var startRideEvent = this.RideEventTimestamps.FirstOrDefault (t => t.Item1 == RideEvent.Start);
        if (startRideEvent == null) {
          this.Log ().Warn ("Ride data is in invalid state: {0}", this.Name);
        }
        return startRideEvent != null ? startRideEvent.Item2 : DateTime.Now;
      }
    }

    [JsonIgnore]
    public DateTime? StopTime {
      get {
        DateTime? lastEventTime = null;
        var lastEvent = this.RideEventTimestamps.LastOrDefault ();
        // A stop time exists only while Stop is the very last event; a Stop followed by any later
        // event gives null, and the ride is treated as still running.
        if (lastEvent == null || lastEvent.Item1 != RideEvent.Stop) {
          lastEvent = null;
        }
        lastEventTime = lastEvent == null ? lastEventTime : lastEvent.Item2;
        return lastEventTime;
      }
    }

    [JsonIgnore]
    public TimeSpan PausedLengthTime {
      get {
        try {
          var pausedTime = new TimeSpan (0);
          // Each Resume adds the gap since the event just before it, which must be a Pause. For
          // example, Pause 10:10, Resume 10:15, Pause 10:30, Resume 10:32 gives 7 minutes.
          for (var i = 0; i < this.RideEventTimestamps.Count (); i++) {
            var currentRideEvent = this.RideEventTimestamps [i];
            if (currentRideEvent.Item1 == RideRecording.RideEvent.Resume) {
              var pausedRideEvent = this.RideEventTimestamps [i - 1];
              // A Resume not preceded by a Pause throws here. A Resume at index 0 fails at i - 1
              // instead. Both land in the catch below and yield zero.
              if (pausedRideEvent.Item1 != RideRecording.RideEvent.Pause) {
                throw new InvalidOperationException ("Missing pause event in RideEventTimestamps.");
              }
              pausedTime += (currentRideEvent.Item2 - pausedRideEvent.Item2);
            }
          }

          // Check for Paused state being last
          var lastRideEvent = this.RideEventTimestamps.LastOrDefault ();
          // A trailing Pause counts up to the current time, so the result keeps growing while the
          // ride stays paused.
          if (lastRideEvent != null && lastRideEvent.Item1 == RideRecording.RideEvent.Pause) {
            pausedTime += DateTime.Now - lastRideEvent.Item2;
          }
          return pausedTime;
        } catch (Exception ex) {
          this.Log ().ErrorException ("Unable to compute pause time of ride", ex);
          return TimeSpan.FromSeconds (0);
        }
      }
    }

    [JsonIgnore]
    public virtual TimeSpan ActiveLengthTime {
      get {
        // Computes stop (or now) minus start minus paused time. For example, Start 10:00, Pause
        // 10:10, Resume 10:15 and Stop 10:45 give 45 − 5 = 40 minutes.
        var stopTime = default (DateTime);
        if (!this.StopTime.HasValue) {
          stopTime = DateTime.Now;
        } else {
          stopTime = this.StopTime.Value;
        }
        var totalTime = stopTime - this.StartTime;
        return totalTime - this.PausedLengthTime;
      }
    }

    // <value>Containing the accumulate distance traveled in meters</value>
    [DebuggerBrowsable (DebuggerBrowsableState.Never)]
    private double totalLengthMeters;
    public double TotalLengthMeters {
      get { return this.totalLengthMeters; }
      set {
        // The comparison is exact, so any change to the double, however tiny, counts as a change.
        if (this.totalLengthMeters == value) {
          return;
        }

        this.totalLengthMeters = value;
        IsChanged = true;
        // ActiveLength wraps this value in a Distance, so its listeners are notified too.
        OnPropertyChanged ("ActiveLength");
        this.OnPropertyChanged ("TotalLengthMeters");
      }
    }

    [JsonIgnore]
    public Distance ActiveLength {
      get {
        return Distance.InMeters (TotalLengthMeters);
      }
    }

    [DebuggerBrowsable (DebuggerBrowsableState.Never)]
    private List<Tuple<RideEvent, DateTime>> rideEventTimestamps;
    public List<Tuple<RideEvent, DateTime>> RideEventTimestamps {
      get { return this.rideEventTimestamps; }
      // The setter is private, and AddRideEvent mutates the list in place, so these notifications
      // fire only when the whole list is replaced.
      private set {
        if (this.rideEventTimestamps == value) {
          return;
        }

        this.rideEventTimestamps = value;
        IsChanged = true;
        OnPropertyChanged ("StartTime");
        OnPropertyChanged ("ActiveLengthTime");
        OnPropertyChanged ("StopTime");
        OnPropertyChanged ("PausedLengthTime");
        this.OnPropertyChanged ("RideEventTimestamps");
      }
    }

    public List<ImageModel> Images { get; set; } = new List<ImageModel> ();

    public IEnumerable<Snapshot> Snapshots { get; set; }

    public List<PositionDetail> PositionDetails { get; set; }
    public double MinElevation { get; set; }
    public double MaxElevation { get; set; }
    public double? AverageSpeed { get; set; }
    public double? MaxSpeed { get; set; }
    public AppSku RideType { get; set; }
    public string DeviceProfileIcon { get; set; }
    public Xamarin.Forms.Color ProfileColor { get; set; }
    public bool IsRecordingOrPaused { get; set; }
    public string RideSubLabelText { get; set; }
    public int? StoppedTimeInSeconds { get; set; }
    /// <summary>
    /// The "h" specifier shows only the hours component, so whole days are dropped: 26 hours 5
    /// minutes prints as "2:05:00".
    /// </summary>
    public string ActiveLengthTimeFormatted => ActiveLengthTime.ToString (@"h\:mm\:ss");
    public string FlyByUrl { get; set; }

    /// <summary>
    /// With a null or empty PositionDetails, the bounds collapse to a single point, GeoCoordinate
    /// used as both corners.
    /// </summary>
    public Bounds GetBounds () => PositionDetails?.Count > 0 ? new Bounds (PositionDetails) : new Bounds (GeoCoordinate, GeoCoordinate);

    /// <summary>
    /// The JSON is built from a RideRecordingDto made from this ride and its position details.
    /// </summary>
    public Newtonsoft.Json.Linq.JObject ToGeoJson () => Newtonsoft.Json.Linq.JObject.FromObject (new RideRecordingDto (this, PositionDetails));

    [DebuggerBrowsable (DebuggerBrowsableState.Never)]
    private string positionsFile;
    public string PositionsFile {
      get { return this.positionsFile; }
      set {
        if (string.Equals (positionsFile, value, StringComparison.Ordinal)) {
          return;
        }

        this.positionsFile = value;
        IsChanged = true;
        OnPropertyChanged ("PositionsFile");
      }
    }

    [DebuggerBrowsable (DebuggerBrowsableState.Never)]
    private readonly List<string> recoveredPositionFiles;
    public List<string> RecoveredPositionFiles {
      get { return this.recoveredPositionFiles; }
    }

    [DebuggerBrowsable (DebuggerBrowsableState.Never)]
    private string linkDataFile;
    public string LinkDataFile {
      get { return this.linkDataFile; }
      set {
        if (string.Equals (linkDataFile, value, StringComparison.Ordinal)) {
          return;
        }

        this.linkDataFile = value;
        IsChanged = true;
        OnPropertyChanged ("LinkDataFile");
      }
    }

    [DebuggerBrowsable (DebuggerBrowsableState.Never)]
    private int ridePropertyChangeAggregator;
    /// <summary>
    /// The value carries no data. Each change sets IsChanged and raises ActiveLengthTime and
    /// ActiveLength notifications.
    /// </summary>
    private int RidePropertyChangeAggregator {
      get { return this.ridePropertyChangeAggregator; }
      set {
        if (this.ridePropertyChangeAggregator == value) {
          return;
        }

        this.ridePropertyChangeAggregator = value;
        IsChanged = true;
        OnPropertyChanged ("ActiveLengthTime");
        OnPropertyChanged ("ActiveLength");
        this.OnPropertyChanged ("RidePropertyChangeAggregator");
      }
    }

    /// <summary>
    /// Members take the implicit values 0 through 4, so reordering them changes each event's
    /// underlying number.
    /// </summary>
    public enum RideEvent {
      Start,
      Stop,
      Pause,
      Resume,
      Extend
    }

    public void AddRideEvent (RideEvent rideEvent)
    {
      // Start event should only happen once per ride
      if (rideEvent == RideEvent.Start) {
        // Only Start is checked for duplicates, and a second Start throws. Other sequences, such
        // as Resume without Pause, are accepted here and surface only in PausedLengthTime.
        if (this.RideEventTimestamps.Any (re => re.Item1 == RideEvent.Start)) {
          throw new InvalidOperationException ();
        }
      }

      // Timestamps use local time, and no PropertyChanged is raised; call RaiseRidePropertyChanges
      // to refresh listeners.
      this.RideEventTimestamps.Add (new Tuple<RideEvent, DateTime> (rideEvent, DateTime.Now));
    }

    public void RaiseRidePropertyChanges ()
    {
      // Incrementing always differs from the old value, so every call passes the equality guard
      // and notifies.
      RidePropertyChangeAggregator++;
    }

    public string GetDefaultPositionsFilename ()
    {
      // The timestamp suffix is appended after the name is made legal, giving
      // "<name>-Positions-yy-MM-dd-HH-mm-ss". Without a CreationDate, each call uses the current
      // time, so repeated calls can return different names.
      var defaultPositionsFile = FileHelpers.GetLegalFileName (this.Name + "-Positions");
      defaultPositionsFile = defaultPositionsFile + "-" +
        (this.CreationDate.HasValue ? this.CreationDate.Value : DateTime.Now).ToString ("yy-MM-dd-HH-mm-ss");
      return defaultPositionsFile;
    }

    public string GetDefaultLinkFilename ()
    {
      // Follows the same pattern as the positions file name, using the "-Link" suffix.
      var defaultPositionsFile = FileHelpers.GetLegalFileName (this.Name + "-Link");
      defaultPositionsFile = defaultPositionsFile + "-" +
        (this.CreationDate.HasValue ? this.CreationDate.Value : DateTime.Now).ToString ("yy-MM-dd-HH-mm-ss");
      return defaultPositionsFile;
    }

    #region INotifyPropertyChanged implementation

    /// <summary>
    /// NonSerialized on the backing field keeps subscribed handlers out of binary serialization.
    /// </summary>
    [field:NonSerialized]
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Virtual, so subclasses can intercept every notification that the setters above raise.
    /// </summary>
    public virtual void OnPropertyChanged (string propertyName)
    {
      if (this.PropertyChanged != null) {
        this.PropertyChanged (this, new PropertyChangedEventArgs (propertyName));
      }
    }

    #endregion
  }
}
