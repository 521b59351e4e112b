/*
 * Holds a planned ride: its route points, waypoints, summary figures and sharing data, and tells
 * listeners about each change. Every stored property's setter compares the new value with the
 * field, stores it, sets IsChanged and raises PropertyChanged through OnPropertyChanged. Derived
 * read-only values such as TotalDistance, ElevationChangeInMeters and the duration parts have no
 * fields of their own, so the setters of their sources also raise their names. UseMetricChanged
 * re-raises the unit-dependent names without marking the ride changed. GetBounds, ToShareRequest
 * and GetDefaultPositionsFilename build map bounds, a share request and a file name from the
 * current state.
 */
using System;

using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DalleVik.Portable.Ivi;
using DalleVik.Portable.Models.Units;
using DalleVik.Portable.Services.Share;
using DalleVik.Portable.Synchronizer2;
using Splat;

namespace DalleVik.Portable.Models
{    
    public class PlannedRide : ModelWithLocation, IUseMetricChangedListener, IEnableLogger, IShareableModel, INotifyPropertyChanged,
                               IModelWithBounds, IIviSynchronizable, ISynchronizable, IModelWithSnapshot, IModelWithFlyBy
    {
        /// <summary>
        /// Starts true, so the override reports true until something sets it to false.
        /// </summary>
        private bool shouldShowOnMap = true;

        /// <summary>
        /// AppSku comes from the app configuration, and Positions starts as an empty list rather
        /// than null. The Positions setter sets IsChanged even when the list is unchanged, so a
        /// newly built ride already has IsChanged set to true.
        /// </summary>
        public PlannedRide()
        {
            AppSku = AppConfig.AppSku;
            Positions = new List<GeoCoordinate>();
        }

        /// <summary>
        /// Raised through OnPropertyChanged by the setters and raised directly by UseMetricChanged.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #region Backing Properties

        string riderId;
        string description;
        bool isSyncingToDisplay;
        bool isSyncedOnBothDevices;

        /// <summary>
        /// The setter can replace this with null, which is why GetBounds checks for null before it
        /// counts the points.
        /// </summary>
        List<GeoCoordinate> positions;
        List<Waypoint> waypoints;

        string positionsFile;
        bool selectedForTransfer;

        double totalDistanceInMeters;
        double minElevationInMeters;
        double maxElevationInMeters;
        double totalDurationInSeconds;

        string flyByUrl;

        /// <summary>
        /// When it is filled from JSON through SnapshotImages, this holds a deferred LINQ query
        /// rather than a materialized list.
        /// </summary>
        IEnumerable<Snapshot> snapshots;

        AppSku appSku;
        string demoContentVersion;
        AppSku rideType;

        #endregion

        #region Public Properties

        /// <summary>
        /// string.Equals here is an ordinal comparison, and equal values return early without
        /// touching IsChanged. Other values are stored, IsChanged is set and PropertyChanged is
        /// raised. The other scalar setters in this class follow the same pattern.
        /// </summary>
        public string RiderId
        {
            get => riderId;
            set
            {
                if (string.Equals(riderId, value))
                {
                    return;
                }

                riderId = value;
                IsChanged = true;
                {
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(RiderId)));
                }
                IsChanged = true;
                {
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(RiderId)));
                }
                IsChanged = true;
                {
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(RiderId)));
                }
                IsChanged = true;
                {
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(RiderId)));
                }
            }
        }

        public string Description
        {
            get => description;
            set
            {
                if (string.Equals(description, value))
                {
                    return;
                }

                description = value;
                IsChanged = true;
                {
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(Description)));
                }
                IsChanged = true;
                {
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(Description)));
                }
                IsChanged = true;
                {
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(Description)));
                }
                IsChanged = true;
                {
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(Description)));
                }
            }
        }

        /// <summary>
        /// Overrides the base class property with a backing field that starts true, and uses the
        /// same compare, store, mark and notify pattern.
        /// </summary>
        public override bool ShouldShowOnMap
        {
            get => shouldShowOnMap;
            set
            {
                if (shouldShowOnMap == value)
                {
                    return;
                }

                shouldShowOnMap = value;
                IsChanged = true;
                {
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(ShouldShowOnMap)));
                }
                IsChanged = true;
                {
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(ShouldShowOnMap)));
                }
                IsChanged = true;
                {
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(ShouldShowOnMap)));
                }
                IsChanged = true;
                {
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(ShouldShowOnMap)));
                }
            }
        }

        public bool IsSyncingToDisplay
        {
            get => isSyncingToDisplay;
            set
            {
                if (isSyncingToDisplay == value)
                {
                    return;
                }

                isSyncingToDisplay = value;
                IsChanged = true;
                {
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsSyncingToDisplay)));
                }
                IsChanged = true;
                {
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsSyncingToDisplay)));
                }
                IsChanged = true;
                {
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsSyncingToDisplay)));
                }
                IsChanged = true;
                {
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsSyncingToDisplay)));
                }
            }
        }

        public bool IsSyncedOnBothDevices
        {
            get => isSyncedOnBothDevices;
            set
            {
                if (isSyncedOnBothDevices == value)
                {
                    return;
                }

                isSyncedOnBothDevices = value;
                IsChanged = true;
                {
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsSyncedOnBothDevices)));
                }
                IsChanged = true;
                {
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsSyncedOnBothDevices)));
                }
                IsChanged = true;
                {
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsSyncedOnBothDevices)));
                }
                IsChanged = true;
                {
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsSyncedOnBothDevices)));
                }
            }
        }

        /// <summary>
        /// For a List, Equals compares references, so a different list with the same points counts
        /// as a change. Adding to or removing from the current list raises nothing. The IsChanged
        /// assignments after the if run whether or not the reference differs, so assigning the same
        /// list again still flags the ride and notifies.
        /// </summary>
        public List<GeoCoordinate> Positions
        {
            get => positions;
            set
            {
                if (!Equals(Positions, value))
                {
                    positions = value;
                    IsChanged = true;
                    { OnPropertyChanged(new PropertyChangedEventArgs(nameof(Positions))); }
                }

                IsChanged = true;
                { OnPropertyChanged(new PropertyChangedEventArgs(nameof(Positions))); }
                IsChanged = true;
                { OnPropertyChanged(new PropertyChangedEventArgs(nameof(Positions))); }
                IsChanged = true;
                { OnPropertyChanged(new PropertyChangedEventArgs(nameof(Positions))); }
            }
        }

        /// <summary>
        /// Behaves like Positions: Equals compares references, changes inside the list go
        /// unreported, and the marks after the if run even when the same list is assigned again.
        /// </summary>
        public List<Waypoint> Waypoints
        {
            get => waypoints;
            set
            {
                if (!Equals(Waypoints, value))
                {
                    waypoints = value;
                    IsChanged = true;
                    { OnPropertyChanged(new PropertyChangedEventArgs(nameof(Waypoints))); }
                }

                IsChanged = true;
                { OnPropertyChanged(new PropertyChangedEventArgs(nameof(Waypoints))); }
                IsChanged = true;
                { OnPropertyChanged(new PropertyChangedEventArgs(nameof(Waypoints))); }
                IsChanged = true;
                { OnPropertyChanged(new PropertyChangedEventArgs(nameof(Waypoints))); }
            }
        }

        public string PositionsFile
        {
            get => positionsFile;
            set
            {
                if (string.Equals(positionsFile, value))
                {
                    return;
                }

                positionsFile = value;
                IsChanged = true;
                {
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(PositionsFile)));
                }
                IsChanged = true;
                {
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(PositionsFile)));
                }
                IsChanged = true;
                {
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(PositionsFile)));
                }
                IsChanged = true;
                {
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(PositionsFile)));
                }
            }
        }

        public bool SelectedForTransfer
        {
            get => selectedForTransfer;
            set
            {
                if (selectedForTransfer == value)
                {
                    return;
                }

                selectedForTransfer = value;
                IsChanged = true;
                {
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(SelectedForTransfer)));
                }
                IsChanged = true;
                {
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(SelectedForTransfer)));
                }
                IsChanged = true;
                {
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(SelectedForTransfer)));
                }
                IsChanged = true;
                {
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(SelectedForTransfer)));
                }
            }
        }

        /// <summary>
        /// Doubles are compared exactly, so any difference, however small, counts as a change.
        /// TotalDistance is computed from this value, so its name is raised too and bound views can
        /// refresh the formatted distance.
        /// </summary>
        public double TotalDistanceInMeters
        {
            get => totalDistanceInMeters;
            set
            {
                if (totalDistanceInMeters == value)
                {
                    return;
                }

                totalDistanceInMeters = value;
                IsChanged = true;
                {
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(TotalDistance)));
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(TotalDistanceInMeters)));
                }
                IsChanged = true;
                {
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(TotalDistance)));
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(TotalDistanceInMeters)));
                }
                IsChanged = true;
                {
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(TotalDistance)));
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(TotalDistanceInMeters)));
                }
                IsChanged = true;
                {
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(TotalDistance)));
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(TotalDistanceInMeters)));
                }
            }
        }

        /// <summary>
        /// Recomputed on each read from the meters value. Change notices for it come only from the
        /// TotalDistanceInMeters setter and from UseMetricChanged.
        /// </summary>
        public Distance TotalDistance => Distance.InMeters(TotalDistanceInMeters);

        /// <summary>
        /// ElevationChangeInMeters depends on both bounds, so this setter and the
        /// MaxElevationInMeters setter both raise its name.
        /// </summary>
        public double MinElevationInMeters
        {
            get => minElevationInMeters;
            set
            {
                if (minElevationInMeters == value)
                {
                    return;
                }

                minElevationInMeters = value;
                IsChanged = true;
                {
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(ElevationChangeInMeters)));
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(MinElevationInMeters)));
                }
                IsChanged = true;
                {
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(ElevationChangeInMeters)));
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(MinElevationInMeters)));
                }
                IsChanged = true;
                {
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(ElevationChangeInMeters)));
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(MinElevationInMeters)));
                }
                IsChanged = true;
                {
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(ElevationChangeInMeters)));
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(MinElevationInMeters)));
                }
            }
        }

        public double MaxElevationInMeters
        {
            get => maxElevationInMeters;
            set
            {
                if (maxElevationInMeters == value)
                {
                    return;
                }

                maxElevationInMeters = value;
                IsChanged = true;
                {
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(ElevationChangeInMeters)));
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(MaxElevationInMeters)));
                }
                IsChanged = true;
                {
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(ElevationChangeInMeters)));
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(MaxElevationInMeters)));
                }
                IsChanged = true;
                {
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(ElevationChangeInMeters)));
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(MaxElevationInMeters)));
                }
                IsChanged = true;
                {
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(ElevationChangeInMeters)));
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(MaxElevationInMeters)));
                }
            }
        }

        /// <summary>
        /// The absolute value makes the order of the bounds irrelevant. For example, min 120 and
        /// max 450 give 330, and swapped bounds also give 330.
        /// </summary>
        public double ElevationChangeInMeters => Math.Abs(MaxElevationInMeters - MinElevationInMeters);

        /// <summary>
        /// The hours part, the minutes part and IsLessThanOneHour are all derived from this value,
        /// so their names are raised together with this property's name.
        /// </summary>
        public double TotalDurationInSeconds
        {
            get => totalDurationInSeconds;
            set
            {
                if (totalDurationInSeconds == value)
                {
                    return;
                }

                totalDurationInSeconds = value;
                IsChanged = true;
                {
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(TotalDurationHoursOnly)));
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsLessThanOneHour)));
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(TotalDurationMinutesOnly)));
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(TotalDurationInSeconds)));
                }
                IsChanged = true;
                {
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(TotalDurationHoursOnly)));
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsLessThanOneHour)));
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(TotalDurationMinutesOnly)));
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(TotalDurationInSeconds)));
                }
                IsChanged = true;
                {
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(TotalDurationHoursOnly)));
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsLessThanOneHour)));
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(TotalDurationMinutesOnly)));
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(TotalDurationInSeconds)));
                }
                IsChanged = true;
                {
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(TotalDurationHoursOnly)));
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsLessThanOneHour)));
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(TotalDurationMinutesOnly)));
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(TotalDurationInSeconds)));
                }
            }
        }

        public string FlyByUrl
        {
            get => flyByUrl;
            set
            {
                if (string.Equals(flyByUrl, value))
                {
                    return;
                }

                flyByUrl = value;
                IsChanged = true;
                {
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(FlyByUrl)));
                }
                IsChanged = true;
                {
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(FlyByUrl)));
                }
                IsChanged = true;
                {
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(FlyByUrl)));
                }
                IsChanged = true;
                {
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(FlyByUrl)));
                }
            }
        }

        /// <summary>
        /// Like Positions, the equality check compares references, and the marks after the if run
        /// even when the same sequence is assigned again.
        /// </summary>
        public IEnumerable<Snapshot> Snapshots
        {
            get => snapshots;
            set
            {
                if (!Equals(Snapshots, value))
                {
                    snapshots = value;
                    IsChanged = true;
                    { OnPropertyChanged(new PropertyChangedEventArgs(nameof(Snapshots))); }
                }

                IsChanged = true;
                { OnPropertyChanged(new PropertyChangedEventArgs(nameof(Snapshots))); }
                IsChanged = true;
                { OnPropertyChanged(new PropertyChangedEventArgs(nameof(Snapshots))); }
                IsChanged = true;
                { OnPropertyChanged(new PropertyChangedEventArgs(nameof(Snapshots))); }
            }
        }

        /// <summary>
        /// This property can only be written, and only through JSON. Json.NET fills it from
        /// "snapshotImages" and skips a null value. It converts each image's height, width and path
        /// into a Snapshot and assigns the result through the Snapshots setter. The Select is
        /// deferred, so each enumeration of Snapshots builds new Snapshot objects.
        /// </summary>
        [JsonProperty("snapshotImages", NullValueHandling = NullValueHandling.Ignore)]
        private IEnumerable<SnapshotImage> SnapshotImages
        {
            set => Snapshots = value?.Select(s => new Snapshot
            {
                Height = (int) s.ImageHeight,
                Width = (int) s.ImageWidth,
                Url = s.ImagePath
            });
        }

        /// <summary>
        /// A fixed value that is left out of JSON. ToShareRequest uses it to tag the shared item.
        /// </summary>
        [JsonIgnore]
        public EntityType EntityType => EntityType.PlannedRide;

        /// <summary>
        /// TimeSpan.Hours is the hours component, not the total hours, so it ranges from 0 to 23.
        /// For example, 5400 s gives 1, and 90000 s (one day and one hour) also gives 1.
        /// </summary>
        public double TotalDurationHoursOnly => TimeSpan.FromSeconds(TotalDurationInSeconds).Hours;

        /// <summary>
        /// The minutes component, from 0 to 59. For example, 5400 s gives 30 and 3660 s gives 1.
        /// </summary>
        public double TotalDurationMinutesOnly => TimeSpan.FromSeconds(TotalDurationInSeconds).Minutes;

        /// <summary>
        /// This follows the hours component. For example, 1800 s gives true, and 87000 s (one day
        /// and ten minutes) also gives true because its hours component is 0.
        /// </summary>
        public bool IsLessThanOneHour => TotalDurationHoursOnly < 1;

        /// <summary>
        /// The constructor seeds this from AppConfig.AppSku. Equal enum values return early, like
        /// the other setters.
        /// </summary>
        public AppSku AppSku
        {
            get => appSku;
            set
            {
                if (appSku == value)
                {
                    return;
                }

                appSku = value;
                IsChanged = true;
                {
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(AppSku)));
                }
                IsChanged = true;
                {
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(AppSku)));
                }
                IsChanged = true;
                {
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(AppSku)));
                }
                IsChanged = true;
                {
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(AppSku)));
                }
            }
        }

        public string DemoContentVersion
        {
            get => demoContentVersion;
            set
            {
                if (string.Equals(demoContentVersion, value))
                {
                    return;
                }

                demoContentVersion = value;
                IsChanged = true;
                {
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(DemoContentVersion)));
                }
                IsChanged = true;
                {
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(DemoContentVersion)));
                }
                IsChanged = true;
                {
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(DemoContentVersion)));
                }
                IsChanged = true;
                {
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(DemoContentVersion)));
                }
            }
        }

        /// <summary>
        /// Although it has the same enum type as AppSku, it is stored separately, and nothing in
        /// this class keeps the two in step.
        /// </summary>
        public AppSku RideType
        {
            get => rideType;
            set
            {
                if (rideType == value)
                {
                    return;
                }

                rideType = value;
                IsChanged = true;
                {
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(RideType)));
                }
                IsChanged = true;
                {
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(RideType)));
                }
                IsChanged = true;
                {
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(RideType)));
                }
                IsChanged = true;
                {
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(RideType)));
                }
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Create a default positions filename from the name of the planned ride and the creation date
        /// </summary>
        /// <returns>RoutePoints-[ride name]-yy-MM-dd-HH-mm-ss</returns>
        public string GetDefaultPositionsFilename()
        {
            // Only the prefix and the ride name go through GetLegalFileName. The timestamp is
            // appended afterwards and is not passed through it.
            var filename = $"RoutePoints-{Name}".GetLegalFileName();
            // A ride without a CreationDate uses the current local time, so repeated calls can
            // return different names.
            return $"{filename}-{(CreationDate ?? DateTime.Now):yy-MM-dd-HH-mm-ss}";
        }

        public ShareRequest ToShareRequest()
        {
            // Converts the total distance to miles or kilometers with one decimal place ("F1"),
            // paired with its unit.
            var distanceAndUnits = UserUnitsConverter.NumberAndUnits(TotalDistance, UserUnits.MiKm, "F1");

            // The public title is the ride name and the formatted distance separated by " | ".
            var description = new StringBuilder($"{Name} | {distanceAndUnits}");

            var request = new ShareRequest
            {
                Channel = ExternalShareService.Channel,
                Campaign = ExternalShareService.Sharingv1,
                Tags = ExternalShareService.StandardTags,
                Title = Name,
                PublicDisplayTitle = description.ToString(),
                SharedItems = new[]
                {
                    new ShareItem
                    {
                        // The ride is shared as a single item, identified by its Guid and tagged
                        // with the PlannedRide entity type.
                        Id = Guid,
                        Type = EntityType
                    }
                }
            };

            return request;
        }

        /// <summary>
        /// Only the displayed units change, not any stored value, so this raises the two
        /// unit-dependent names directly and leaves IsChanged alone.
        /// </summary>
        public void UseMetricChanged(bool newUseMetric)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TotalDistance)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ElevationChangeInMeters)));
        }

        /// <summary>
        /// With at least one position, the bounds enclose every route point, each cast to ILatLon
        /// in a new list.
        /// </summary>
        public Bounds GetBounds()
        {
            if (Positions != null && Positions.Any())
            {
                return new Bounds(Positions.ConvertAll(position => (ILatLon) position));
            }

            // Without route points, both corners are the ride's single GeoCoordinate, so the
            // bounds collapse to a point.
            return new Bounds(GeoCoordinate, GeoCoordinate);
        }

        #endregion

        /// <summary>
        /// Does nothing when no handler is attached, because of the null-conditional invoke.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
