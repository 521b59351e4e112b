/*
 * Models a planned ride whose route is held in a feature collection of waypoints, route segments
 * and a planned track. Distance, elevation and duration figures are not stored but read from the
 * track's route properties each time they are asked for. Every settable property follows one
 * pattern: return early on an equal value, otherwise store it, set IsChanged on the base model and
 * raise PropertyChanged. Route edits are bracketed by BeginEdit and then ApplyEdit or CancelEdit,
 * which keep snapshots of the collection on a stack so they unwind in reverse order. The class
 * also builds share requests, map bounds, a default positions file name and a generated ride name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PropertyChanged;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.Models.Units;
using DalleVik.Portable.Services.Share;
using DalleVik.Portable.Services.V2;
using DalleVik.Portable.Ivi;
using DalleVik.Portable.Synchronizer2;

namespace DalleVik.Portable.Models.V2
{
    public class PlannedRide : ModelWithLocation, IUseMetricChangedListener, Splat.IEnableLogger, IShareableModel, INotifyPropertyChanged, IModelWithBounds, IIviSynchronizable, ISynchronizable, IModelWithSnapshot, IModelWithFlyBy
    {
        string riderId;
        string description;
        bool isSyncingToDisplay;
        /// <summary>
        /// Starts as true, so a new ride is shown on the map until a caller hides it.
        /// </summary>
        bool shouldShowOnMap = true;
        bool isSyncedOnBothDevices;
        PlannedRideFeatureCollection featureCollection;

        public PlannedRide()
        {
            // Goes through the AppSku setter, so the new model is marked changed unless the
            // configured value equals the enum default.
            AppSku = AppConfig.AppSku;
        }

        /// <summary>
        /// Write-only and private: it exists only so JSON under "snapshotImages" is turned into
        /// Snapshot objects on deserialization, and it is never written back out under that name.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "snapshotImages")]
        private IEnumerable<SnapshotImage> SnapshotImages
        {
            set
            {
                // Select is deferred, so Snapshots holds a query over the incoming images, and
                // each enumeration builds fresh Snapshot objects. A null input leaves Snapshots
                // null.
                Snapshots = value?.Select(s => new Snapshot { Height = (int)s.ImageHeight, Width = (int)s.ImageWidth, Url = s.ImagePath });
            }
        }
 
        [JsonIgnore]
        public RouteSegmentPreview RouteSegmentPreview
        {
            [DebuggerStepThrough]
            get
            {
                return routeSegmentPreview;
            }
            [DebuggerStepThrough]
            set
            {
                // object.Equals treats two nulls as equal and otherwise calls the value's Equals,
                // so assigning an equal preview leaves IsChanged and listeners untouched.
                if (object.Equals(routeSegmentPreview, value))
                {
                    return;
                }
                routeSegmentPreview = value;
                base.IsChanged = true;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(RouteSegmentPreview)));
            }
        }
        RouteSegmentPreview routeSegmentPreview;
        
        string positionsFile;
        bool selectedForTransfer;
        string flyByUrl;
        IEnumerable<Snapshot> snapshots;
        AppSku appSku;
        string demoContentVersion;
        AppSku rideType;
        IDictionary<string, JToken> extensionData;
        EntityColor? color;

        public override EntityColor? Color
        {
            get { return color; }
        }

        /// <summary>
        /// Note that this value is not settable
        /// </summary>
        /// <value>The total distance in meters.</value>
        [JsonIgnore]
        public double TotalDistanceInMeters => ((PlannedRideFeatureRouteProperties)FeatureCollection?.PlannedTrackFeature?.Properties)?.TotalLengthInMeters ?? 0;

        /// <summary>
        /// Wraps the meter figure in a Distance value so it can be formatted in the user's units,
        /// as in ToShareRequest. It is 0 m when there is no planned track.
        /// </summary>
        [JsonIgnore]
        public Distance TotalDistance => Distance.InMeters(TotalDistanceInMeters);

        /// <summary>
        /// Each link in the chain may be null, and any null yields 0, so a ride with no planned
        /// track reports zero for every derived figure.
        /// </summary>
        [JsonIgnore]
        public double MinElevationInMeters => ((PlannedRideFeatureRouteProperties)FeatureCollection?.PlannedTrackFeature?.Properties)?.MinElevation ?? 0;

        [JsonIgnore]
        public double MaxElevationInMeters => ((PlannedRideFeatureRouteProperties)FeatureCollection?.PlannedTrackFeature?.Properties)?.MaxElevation ?? 0;

        /// <summary>
        /// Uses the spread between the extremes, not the total climb. With a minimum of 120 m and a
        /// maximum of 480 m it gives 360 m; with no track both are 0, so it gives 0.
        /// </summary>
        [JsonIgnore]
        public double ElevationChangeInMeters => Math.Abs(MaxElevationInMeters - MinElevationInMeters);

        /// <summary>
        /// Feeds the hours and minutes parts below and IsLessThanOneHour.
        /// </summary>
        [JsonIgnore]
        public double TotalDurationInSeconds => ((PlannedRideFeatureRouteProperties)FeatureCollection?.PlannedTrackFeature?.Properties)?.TotalDurationInSeconds ?? 0;

        public string FlyByUrl
        {
            [DebuggerStepThrough]
            get
            {
                return flyByUrl;
            }
            [DebuggerStepThrough]
            set
            {
                // Ordinal comparison is exact and case-sensitive, so a change only in letter case
                // still counts as a change.
                if (string.Equals(flyByUrl, value, StringComparison.Ordinal))
                {
                    return;
                }
                flyByUrl = value;
                base.IsChanged = true;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(FlyByUrl)));
            }
        }

        public IEnumerable<Snapshot> Snapshots
        {
            [DebuggerStepThrough]
            get
            {
                return snapshots;
            }
            [DebuggerStepThrough]
            set
            {
                // Unlike most setters here, it sets IsChanged and raises the notification on every
                // assignment, including assigning the same collection again.
                if (!object.Equals(Snapshots, value))
                {
                    snapshots = value;
                }
                base.IsChanged = true;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Snapshots)));
            }
        }

        /// <summary>
        /// Fixed for this class and sent as the item type in ToShareRequest.
        /// </summary>
        [JsonIgnore]
        public EntityType EntityType => EntityType.PlannedRide;

        public string RiderId
        {
            [DebuggerStepThrough]
            get
            {
                return riderId;
            }
            [DebuggerStepThrough]
            set
            {
                if (String.Equals(riderId, value, StringComparison.Ordinal))
                {
                    return;
                }
                riderId = value;
                base.IsChanged = true;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(RiderId)));
            }
        }

        public string Description
        {
            [DebuggerStepThrough]
            get
            {
                return description;
            }
            [DebuggerStepThrough]
            set
            {
                if (String.Equals(description, value, StringComparison.Ordinal))
                {
                    return;
                }
                description = value;
                base.IsChanged = true;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Description)));
            }
        }

        public override bool ShouldShowOnMap
        {
            [DebuggerStepThrough]
            get
            {
                return shouldShowOnMap;
            }
            [DebuggerStepThrough]
            set
            {
                if (shouldShowOnMap == value)
                {
                    return;
                }
                shouldShowOnMap = value;
                base.IsChanged = true;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ShouldShowOnMap)));
            }
        }

        /// <summary>
        /// TimeSpan.Hours is only the hours part, from 0 to 23, with whole days dropped. 5400 s
        /// gives 1, and 91800 s (one day and 1.5 hours) also gives 1.
        /// </summary>
        [JsonIgnore]
        public double TotalDurationHoursOnly => TimeSpan.FromSeconds(TotalDurationInSeconds).Hours;

        /// <summary>
        /// The minutes part, from 0 to 59; 5400 s gives 30.
        /// </summary>
        [JsonIgnore]
        public double TotalDurationMinutesOnly => TimeSpan.FromSeconds(TotalDurationInSeconds).Minutes;

        /// <summary>
        /// Tests only the hours part, so 1800 s is true and 5400 s is false, while exactly 86400 s
        /// (one day) has an hours part of 0 and is also true.
        /// </summary>
        [JsonIgnore]
        public bool IsLessThanOneHour => TotalDurationHoursOnly < 1;

        public bool IsSyncingToDisplay
        {
            [DebuggerStepThrough]
            get
            {
                return isSyncingToDisplay;
            }
            [DebuggerStepThrough]
            set
            {
                if (isSyncingToDisplay == value)
                {
                    return;
                }
                isSyncingToDisplay = value;
                base.IsChanged = true;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsSyncingToDisplay)));
            }
        }

        public bool IsSyncedOnBothDevices
        {
            [DebuggerStepThrough]
            get
            {
                return isSyncedOnBothDevices;
            }
            [DebuggerStepThrough]
            set
            {
                if (isSyncedOnBothDevices == value)
                {
                    return;
                }
                isSyncedOnBothDevices = value;
                base.IsChanged = true;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsSyncedOnBothDevices)));
            }
        }

        public PlannedRideFeatureCollection FeatureCollection
        {
            [DebuggerStepThrough]
            get
            {
                return featureCollection;
            }
            [DebuggerStepThrough]
            set
            {
                if (object.Equals(featureCollection, value))
                {
                    return;
                }
                // The derived figures below have no setters of their own and are computed from
                // this collection, so they are announced here for bindings to re-read them;
                // FeatureCollection itself is announced last.
                featureCollection = value;
                base.IsChanged = true;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(TotalDistanceInMeters)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(TotalDistance)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(MinElevationInMeters)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ElevationChangeInMeters)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(MaxElevationInMeters)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(TotalDurationInSeconds)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(TotalDurationHoursOnly)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsLessThanOneHour)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(TotalDurationMinutesOnly)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(FeatureCollection)));
            }
        }

        public string PositionsFile
        {
            [DebuggerStepThrough]
            get
            {
                return positionsFile;
            }
            [DebuggerStepThrough]
            set
            {
                if (string.Equals(positionsFile, value, StringComparison.Ordinal))
                {
                    return;
                }
                positionsFile = value;
                base.IsChanged = true;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(PositionsFile)));
            }
        }

        public bool SelectedForTransfer
        {
            [DebuggerStepThrough]
            get
            {
                return selectedForTransfer;
            }
            [DebuggerStepThrough]
            set
            {
                if (selectedForTransfer == value)
                {
                    return;
                }
                selectedForTransfer = value;
                base.IsChanged = true;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SelectedForTransfer)));
            }
        }

        public AppSku AppSku
        {
            [DebuggerStepThrough]
            get
            {
                return appSku;
            }
            [DebuggerStepThrough]
            set
            {
                if (appSku == value)
                {
                    return;
                }
                appSku = value;
                base.IsChanged = true;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(AppSku)));
            }
        }

        public string DemoContentVersion
        {
            [DebuggerStepThrough]
            get
            {
                return demoContentVersion;
            }
            [DebuggerStepThrough]
            set
            {
                if (String.Equals(demoContentVersion, value, StringComparison.Ordinal))
                {
                    return;
                }
                demoContentVersion = value;
                base.IsChanged = true;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(DemoContentVersion)));
            }
        }

        public AppSku RideType
        {
            [DebuggerStepThrough]
            get
            {
                return rideType;
            }
            [DebuggerStepThrough]
            set
            {
                if (rideType == value)
                {
                    return;
                }
                rideType = value;
                base.IsChanged = true;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(RideType)));
            }
        }

        public IDictionary<string, JToken> ExtensionData
        {
            [DebuggerStepThrough]
            get
            {
                return extensionData;
            }
            [DebuggerStepThrough]
            set
            {
                // Like Snapshots, marks the model changed and notifies on every assignment, even
                // when the same dictionary is set again.
                if (!object.Equals(ExtensionData, value))
                {
                    extensionData = value;
                }
                base.IsChanged = true;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ExtensionData)));
            }
        }

        public string GetDefaultPositionsFilename()
        {
            // Prefixes the ride name and passes it through GetLegalFileName so it can be used as a
            // file name.
            var legalizedName = FileHelpers.GetLegalFileName("RouteFeatures-" + Name);
            // Falls back to the current local time when there is no creation date, so two calls on
            // an unsaved ride can return different names.
            var date = CreationDate ?? DateTime.Now;
            // The custom format gives two-digit year, month, day, 24-hour hour, minute and second
            // joined by hyphens, so names sort by time within one century.
            return legalizedName + "-" + date.ToString("yy-MM-dd-HH-mm-ss") + ".json";
        }

        /// <summary>
        /// Builds a request that shares exactly one item, this ride, identified by its Guid and
        /// EntityType.
        /// </summary>
        public ShareRequest ToShareRequest()
        {
 
                // Always formats in miles or kilometres with one decimal ("F1"), whatever the
                // user's current unit setting.
                var totalDistanceLabel = UserUnitsConverter.NumberAndUnits(TotalDistance, UserUnits.MiKm, "F1");
                var entityTitleStringBuilder =
                    new StringBuilder(Name + " | " + totalDistanceLabel);
                var shareRequest = new ShareRequest();
                shareRequest.Channel = ExternalShareService.Channel;
                shareRequest.Campaign = ExternalShareService.Sharingv1;
                shareRequest.Tags = ExternalShareService.StandardTags;
                shareRequest.Title = Name;
                // The public title pairs the name with the distance, as in "Name | 12.3 km", while
                // Title carries the bare name.
                shareRequest.PublicDisplayTitle = entityTitleStringBuilder.ToString();
                shareRequest.SharedItems=
                    new[]
                    {
                        new ShareItem
                        {
                            Id = Guid,
                            Type = EntityType
                        }
                    } ;
                return shareRequest;
           
        }

		/// <summary>
		/// Uses the metric changed.
		/// This function should update any of the properties that are dependent on the user unit settings
		/// </summary>
		/// <param name="newUseMetric">If set to <c>true</c> new use metric.</param>
		[SuppressPropertyChangedWarnings]
		public void UseMetricChanged(bool newUseMetric)
        {
            // Only these two figures are announced, and the flag is not read, because listeners
            // are expected to re-read the values and format them in the new units.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TotalDistance)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ElevationChangeInMeters)));
        }

        public Bounds GetBounds()
        {
            // Returns null, not empty bounds, when there is no collection or it has no features,
            // so callers must handle a null result.
            if (FeatureCollection == null || !FeatureCollection.Any())
            {
                return null;
            }

            // Assumes every waypoint has point geometry and every route segment has line-string
            // geometry; the casts throw otherwise.
            var waypointCoordinates =
                FeatureCollection.Waypoints.Select(a => (ILatLon) ((PlannedRidePointGeometry) a.Geometry).Coordinate)
                    .ToList();
            // Appends every vertex of every segment after the waypoints, so the bounds cover the
            // drawn route and not only its stops.
            waypointCoordinates.AddRange(
                FeatureCollection.RouteSegments.SelectMany(a =>
                    ((PlannedRideLineStringGeometry) a.Geometry).Coordinates.Cast<ILatLon>()));

            return new Bounds(waypointCoordinates);
        }

        /// <summary>
        /// Pushes a clone of the current collection as an undo point; calls may nest, each adding
        /// one more snapshot. A null collection makes Clone throw.
        /// </summary>
        public void BeginEdit()
        {
            FeatureCollectionEditStack.Push(FeatureCollection.Clone());
        }

        /// <summary>
        /// Keeps the current collection and discards only the most recent undo point; with none on
        /// the stack it does nothing.
        /// </summary>
        public void ApplyEdit()
        {
            if (FeatureCollectionEditStack.Count > 0)
            {
                FeatureCollectionEditStack.Pop();
            }
        }

        /// <summary>
        /// Keeps the current collection and drops every undo point, so no later CancelEdit can roll
        /// back.
        /// </summary>
        public void ApplyAllEdits()
        {
            FeatureCollectionEditStack.Clear();
        }

        /// <summary>
        /// Restores the latest snapshot through the FeatureCollection setter, so every derived
        /// figure is announced again.
        /// </summary>
        public void CancelEdit()
        {
            if (FeatureCollectionEditStack.Count > 0)
            {
                FeatureCollection = FeatureCollectionEditStack.Pop();
            }
        }

        /// <summary>
        /// Pops down to the oldest snapshot. After BeginEdit on A, an edit to B, BeginEdit on B and
        /// an edit to C, CancelEdit restores B, while CancelAllEdits restores A.
        /// </summary>
        public void CancelAllEdits()
        {
            while (FeatureCollectionEditStack.Count > 0)
            {
                FeatureCollection = FeatureCollectionEditStack.Pop();
            }
        }

        /// <summary>
        /// Only fills in a missing name, and builds it from the list of existing planned rides
        /// through the generic ordinal-name format.
        /// </summary>
        public async Task GenerateDefaultNameAsync(IPlannedRideService plannedRideService, Extensions.IThreadInvocationHelper threadHelper)
        {
            // Do not generate a new name if the model already has one
            if (!string.IsNullOrWhiteSpace(Name)) {
                return;
            }

            // Fetching all planned rides runs on a background thread, and the returned task
            // completes once the name is set.
            await threadHelper.InvokeOnBackgroundThread(async () =>
            {
                var plannedRides = await plannedRideService.Get();
                Name = StringExtensions.GenerateGenericOrdinalName(StringResources.RidePlanningGenericNameFormat, plannedRides);
                // Raised inside the background lambda, so handlers of this event run on that
                // thread, not the caller's.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Name)));
            });
        }

        /// <summary>
        /// Private and only read by the edit methods; the stack is created with the model and never
        /// set again in this class.
        /// </summary>
        Stack<PlannedRideFeatureCollection> FeatureCollectionEditStack
        {
            [DebuggerStepThrough]
            get
            {
                return featureCollectionEditStack;
            }
            [DebuggerStepThrough]
            set
            {
                if (!object.Equals(FeatureCollectionEditStack, value))
                {
                    featureCollectionEditStack = value;
                }
                base.IsChanged = true;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(FeatureCollectionEditStack)));
            }
        }
        /// <summary>
        /// Holds FeatureCollection snapshots for the edit methods, with the most recent undo point
        /// on top.
        /// </summary>
        Stack<PlannedRideFeatureCollection> featureCollectionEditStack = new Stack<PlannedRideFeatureCollection>();


        public event PropertyChangedEventHandler PropertyChanged;
        [SuppressPropertyChangedWarnings]
		protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // Copying the delegate first means a handler removed on another thread between the
            // check and the call cannot leave a null to invoke.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, eventArgs);
        }
    }
}
