/*
 * Loads every kind of locally stored app data into bindable lists for an inspection page, and
 * formats a chosen item as text for display and the clipboard. OnAppearing runs the loaders in a
 * fixed order. It grows one StringBuilder log and pushes it into AppDataStatus after each step, so
 * the page shows progress. Each loader clears its ObservableCollection, refills it from a
 * repository or service, sets its counts and preselects the first item. GetDetailsCommand reads
 * those selections later: it routes a string parameter to one Parse method, stores the text in the
 * matching status property and copies it to the clipboard.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Polly;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.V2;
using PlannedRide = DalleVik.Portable.Models.V2.PlannedRide;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.Equipments;
using DalleVik.Portable.Storage;
using DalleVik.Portable.Storage.V2;
using IPlannedRideRepository = DalleVik.Portable.Storage.V2.IPlannedRideRepository;
using Xamarin.Essentials;

namespace DalleVik.Portable.PageModels
{
    /// <summary>
    /// Holds one group of fields and properties per data kind: list, count, deleted count,
    /// selection and detail text. Each group is filled by a matching loader method and read by one
    /// branch of GetDetailsCommand. Every property setter raises PropertyChanged only when the new
    /// value differs from the stored one.
    /// </summary>
    public class ValidateAppDataPageModel : PageModelBase
    {
        /// <summary>
        /// Read only by GetCurrentAuthState, both for the cached state and users and for a fresh
        /// Get to compare against.
        /// </summary>
        private readonly IAuthStateService authStateService;
        /// <summary>
        /// Used only to check whether the current access token has expired.
        /// </summary>
        private readonly IOidcClient authClient;
        /// <summary>
        /// Source of CurrentConfiguration, whose per-type sync dates GetSynchronizationData lists.
        /// </summary>
        private readonly IConfigurationService configurationService;
        /// <summary>
        /// Only RemoveUserGeneratedContentCommand calls into this service.
        /// </summary>
        private readonly IWipeoutService wipeoutService;
        /// <summary>
        /// Supplies the equipment list that GetGenerators turns into Generator objects.
        /// </summary>
        private readonly IEquipmentService equipmentService;
        private readonly IRepository<Vehicle> vehicleRepository;
        /// <summary>
        /// Queried for feature data only when vehicle details are requested with the FCS meta key.
        /// </summary>
        private readonly IFCSService fcsService;
        private readonly IRepository<RideRecording> rideRecordingRepo;
        /// <summary>
        /// Holds the rides in progress, which GetRideRecordings injects at the top of the stored
        /// recordings.
        /// </summary>
        private readonly IRideRecordingStateService rideRecordingStateService;
        private readonly IRepository<Waypoint> waypointRepo;
        private readonly IPlannedRideRepository plannedRideRepo;
        private readonly IRepository<Geofence> geofenceRepo;
        private readonly ICollectionRepository collectionRepo;
        private readonly IThreadInvocationHelper threadHelper;

        /// <summary>
        /// Holds the whole load log from OnAppearing, or the auth summary after the AuthState
        /// command replaces it.
        /// </summary>
        private string _appDataStatus;
        private AuthenticationState _authenticationState;
        private AuthState _currentAuthenticatedUser;
        private User _user;
        /// <summary>
        /// Null means no authenticated user was present when GetCurrentAuthState last ran; false
        /// means a user exists whose token has not expired.
        /// </summary>
        private bool? _hasTokenExpired;
        /// <summary>
        /// The collection fields start as empty instances so loaders can call Clear and add to them
        /// at once. The loaders refill these same instances rather than assigning new ones.
        /// </summary>
        private ObservableCollection<string> _lastSynchronizedDates = new ObservableCollection<string>();

        private ObservableCollection<Vehicle> _vehicles = new ObservableCollection<Vehicle>();
        private int _vehicleCount;
        private Vehicle _selectedVehicle;
        private string _vehicleDataStatus;

        private ObservableCollection<Generator> _generators = new ObservableCollection<Generator>();
        private int _generatorCount;
        private Generator _selectedGenerator;
        private string _generatorDataStatus;

        private ObservableCollection<RideRecording> _rideRecordings = new ObservableCollection<RideRecording>();
        private int _rideRecordingCount;
        /// <summary>
        /// Deleted counts are kept apart from the active counts because the loaders count
        /// soft-deleted entries out of the same list as the active ones.
        /// </summary>
        private int _rideRecordingDeletedCount;
        private RideRecording _selectedRideRecording;
        private string _rideRecordingDataStatus;

        private ObservableCollection<Waypoint> _waypoints = new ObservableCollection<Waypoint>();
        private int _waypointCount;
        private int _waypointDeletedCount;
        private Waypoint _selectedWaypoint;
        private string _waypointDataStatus;

        private ObservableCollection<PlannedRide> _plannedRides = new ObservableCollection<PlannedRide>();
        private int _plannedRideCount;
        private int _plannedRideDeletedCount;
        private PlannedRide _selectedPlannedRide;
        private string _plannedRideDataStatus;

        private ObservableCollection<Geofence> _geofences = new ObservableCollection<Geofence>();
        private int _geofenceCount;
        private int _geofenceDeletedCount;
        private Geofence _selectedGeofence;
        private string _geofenceDataStatus;

        private ObservableCollection<Collection> _collections = new ObservableCollection<Collection>();
        private int _collectionCount;
        private int _collectionDeletedCount;
        private Collection _selectedCollection;
        private string _collectionDataStatus;

        /// <summary>
        /// All dependencies arrive through the constructor and are only stored here; no data is
        /// loaded until OnAppearing runs.
        /// </summary>
        public ValidateAppDataPageModel(IAuthStateService authStateService, IOidcClient authClient,
            IConfigurationService configurationService, IWipeoutService wipeoutService,
            IEquipmentService equipmentService, IRepository<Vehicle> vehicleRepository, IFCSService fcsService,
            IRepository<RideRecording> rideRecordingRepo, IRideRecordingStateService rideRecordingStateService,
            IRepository<Waypoint> waypointRepo, IPlannedRideRepository plannedRideRepo, 
            IRepository<Geofence> geofenceRepo, ICollectionRepository collectionRepo,
            IThreadInvocationHelper threadHelper)
        {
            this.authStateService = authStateService;
            this.authClient = authClient;
            this.configurationService = configurationService;
            this.wipeoutService = wipeoutService;
            this.equipmentService = equipmentService;
            this.vehicleRepository = vehicleRepository;
            this.fcsService = fcsService;
            this.rideRecordingRepo = rideRecordingRepo;
            this.rideRecordingStateService = rideRecordingStateService;
            this.waypointRepo = waypointRepo;
            this.plannedRideRepo = plannedRideRepo;
            this.geofenceRepo = geofenceRepo;
            this.collectionRepo = collectionRepo;
            this.threadHelper = threadHelper;
        }

        /// <summary>
        /// Bound to the load log. The setter compares with ordinal string equality, so assigning
        /// identical text twice notifies only once.
        /// </summary>
        public string AppDataStatus
        {
            get => _appDataStatus;
            protected set
            {
                if (string.Equals(_appDataStatus, value))
                    return;

                _appDataStatus = value;
                RaisePropertyChanged(nameof(AppDataStatus));
            }
        }

        #region AuthState Properties

        /// <summary>
        /// Filled by GetCurrentAuthState from the auth service's cached state; it stays at its
        /// default until the AuthState command runs.
        /// </summary>
        public AuthenticationState AuthenticationState
        {
            get => _authenticationState;
            protected set
            {
                if (_authenticationState == value)
                    return;

                _authenticationState = value;
                RaisePropertyChanged(nameof(AuthenticationState));
            }
        }

        /// <summary>
        /// Its AccessToken feeds the expiry check, and its token fields are printed by the
        /// AuthState command when it is not null.
        /// </summary>
        public AuthState CurrentAuthenticatedUser
        {
            get => _currentAuthenticatedUser;
            protected set
            {
                if (Equals(_currentAuthenticatedUser, value))
                    return;

                _currentAuthenticatedUser = value;
                RaisePropertyChanged(nameof(CurrentAuthenticatedUser));
            }
        }

        /// <summary>
        /// Taken from the auth service's CurrentUser, separately from CurrentAuthenticatedUser.
        /// </summary>
        public User User
        {
            get => _user;
            protected set
            {
                if (Equals(_user, value))
                    return;

                _user = value;
                RaisePropertyChanged(nameof(User));
            }
        }

        public bool? HasTokenExpired
        {
            get => _hasTokenExpired;
            protected set
            {
                if (Equals(_hasTokenExpired, value))
                    return;

                _hasTokenExpired = value;
                RaisePropertyChanged(nameof(HasTokenExpired));
            }
        }

        /// <summary>
        /// Equals here is reference equality for ObservableCollection, so any different instance
        /// notifies even with the same contents. GetSynchronizationData never assigns this
        /// property; it clears and adds to the existing instance.
        /// </summary>
        public ObservableCollection<string> LastSynchronizedDates
        {
            get => _lastSynchronizedDates;
            protected set
            {
                if (Equals(_lastSynchronizedDates, value))
                    return;

                _lastSynchronizedDates = value;
                RaisePropertyChanged(nameof(LastSynchronizedDates));
            }
        }

        #endregion AuthState Properties

        #region Vehicle Properties

        /// <summary>
        /// GetVehicles refills this instance in place, so bindings rely on the collection's own
        /// change events rather than on this setter.
        /// </summary>
        public ObservableCollection<Vehicle> Vehicles
        {
            get => _vehicles;
            protected set
            {
                if (Equals(_vehicles, value))
                    return;

                _vehicles = value;
                RaisePropertyChanged(nameof(Vehicles));
            }
        }

        /// <summary>
        /// Set only when GetVehicles finds at least one vehicle; an empty result leaves the earlier
        /// count in place.
        /// </summary>
        public int VehicleCount
        {
            get => _vehicleCount;
            protected set
            {
                if (_vehicleCount == value)
                    return;
                _vehicleCount = value;
                RaisePropertyChanged(nameof(VehicleCount));
            }
        }

        /// <summary>
        /// The public setter lets the page write the user's choice back. The details command
        /// formats whichever vehicle is selected here.
        /// </summary>
        public Vehicle SelectedVehicle
        {
            get => _selectedVehicle;
            set
            {
                if (Equals(_selectedVehicle, value))
                    return;

                _selectedVehicle = value;
                RaisePropertyChanged(nameof(SelectedVehicle));
            }
        }

        /// <summary>
        /// Holds the formatted details of SelectedVehicle. An empty value means the details are
        /// hidden, and the command's toggle tests for exactly that.
        /// </summary>
        public string VehicleDataStatus
        {
            get => _vehicleDataStatus;
            set // this needs to be public for binding to work properly
            {
                if (string.Equals(_vehicleDataStatus, value))
                    return;

                _vehicleDataStatus = value;
                RaisePropertyChanged(nameof(VehicleDataStatus));
            }
        }

        #endregion Vehicle Properties

        #region Generator Properties

        public ObservableCollection<Generator> Generators
        {
            get => _generators;
            protected set
            {
                if (Equals(_generators, value))
                    return;

                _generators = value;
                RaisePropertyChanged(nameof(Generators));
            }
        }

        /// <summary>
        /// Counts every parsed generator. There is no deleted count because GetGenerators does not
        /// look at deletion state.
        /// </summary>
        public int GeneratorCount
        {
            get => _generatorCount;
            protected set
            {
                if (_generatorCount == value)
                    return;
                _generatorCount = value;
                RaisePropertyChanged(nameof(GeneratorCount));
            }
        }

        public Generator SelectedGenerator
        {
            get => _selectedGenerator;
            set
            {
                if (Equals(_selectedGenerator, value))
                    return;

                _selectedGenerator = value;
                RaisePropertyChanged(nameof(SelectedGenerator));
            }
        }

        /// <summary>
        /// Unlike VehicleDataStatus, this setter is protected, so only code in this class changes
        /// it.
        /// </summary>
        public string GeneratorDataStatus
        {
            get => _generatorDataStatus;
            protected set
            {
                if (string.Equals(_generatorDataStatus, value))
                    return;

                _generatorDataStatus = value;
                RaisePropertyChanged(nameof(GeneratorDataStatus));
            }
        }

        #endregion Generator Properties

        #region RideRecording Properties

        public ObservableCollection<RideRecording> RideRecordings
        {
            get => _rideRecordings;
            protected set
            {
                if (Equals(_rideRecordings, value))
                    return;

                _rideRecordings = value;
                RaisePropertyChanged(nameof(RideRecordings));
            }
        }

        /// <summary>
        /// Counts only entries whose IsSoftDeleted is false, including any injected current ride.
        /// </summary>
        public int RideRecordingCount
        {
            get => _rideRecordingCount;
            protected set
            {
                if (_rideRecordingCount == value)
                    return;
                _rideRecordingCount = value;
                RaisePropertyChanged(nameof(RideRecordingCount));
            }
        }

        /// <summary>
        /// Counts entries whose IsSoftDeleted is true. Together with RideRecordingCount, it forms
        /// the two lines GetRideRecordings reports.
        /// </summary>
        public int RideRecordingDeletedCount
        {
            get => _rideRecordingDeletedCount;
            protected set
            {
                if (_rideRecordingDeletedCount == value)
                    return;
                _rideRecordingDeletedCount = value;
                RaisePropertyChanged(nameof(RideRecordingDeletedCount));
            }
        }

        /// <summary>
        /// Defaults to the first list entry after loading, which is an injected current ride
        /// whenever one was added.
        /// </summary>
        public RideRecording SelectedRideRecording
        {
            get => _selectedRideRecording;
            set
            {
                if (Equals(_selectedRideRecording, value))
                    return;

                _selectedRideRecording = value;
                RaisePropertyChanged(nameof(SelectedRideRecording));
            }
        }

        public string RideRecordingDataStatus
        {
            get => _rideRecordingDataStatus;
            protected set
            {
                if (string.Equals(_rideRecordingDataStatus, value))
                    return;

                _rideRecordingDataStatus = value;
                RaisePropertyChanged(nameof(RideRecordingDataStatus));
            }
        }

        #endregion RideRecording Properties

        #region Waypoint Properties

        public ObservableCollection<Waypoint> Waypoints
        {
            get => _waypoints;
            protected set
            {
                if (Equals(_waypoints, value))
                    return;

                _waypoints = value;
                RaisePropertyChanged(nameof(Waypoints));
            }
        }

        /// <summary>
        /// Active and deleted waypoint counts both come from the single list filled by
        /// GetWaypoints.
        /// </summary>
        public int WaypointCount
        {
            get => _waypointCount;
            protected set
            {
                if (_waypointCount == value)
                    return;
                _waypointCount = value;
                RaisePropertyChanged(nameof(WaypointCount));
            }
        }

        public int WaypointDeletedCount
        {
            get => _waypointDeletedCount;
            protected set
            {
                if (_waypointDeletedCount == value)
                    return;
                _waypointDeletedCount = value;
                RaisePropertyChanged(nameof(WaypointDeletedCount));
            }
        }

        public Waypoint SelectedWaypoint
        {
            get => _selectedWaypoint;
            set
            {
                if (Equals(_selectedWaypoint, value))
                    return;

                _selectedWaypoint = value;
                RaisePropertyChanged(nameof(SelectedWaypoint));
            }
        }

        public string WaypointDataStatus
        {
            get => _waypointDataStatus;
            protected set
            {
                if (string.Equals(_waypointDataStatus, value))
                    return;

                _waypointDataStatus = value;
                RaisePropertyChanged(nameof(WaypointDataStatus));
            }
        }

        #endregion Waypoint Properties

        #region PlannedRide Properties

        /// <summary>
        /// The element type is the V2 PlannedRide chosen by the using alias, matching the V2
        /// repository that fills the list.
        /// </summary>
        public ObservableCollection<PlannedRide> PlannedRides
        {
            get => _plannedRides;
            protected set
            {
                if (Equals(_plannedRides, value))
                    return;

                _plannedRides = value;
                RaisePropertyChanged(nameof(PlannedRides));
            }
        }

        public int PlannedRideCount
        {
            get => _plannedRideCount;
            protected set
            {
                if (_plannedRideCount == value)
                    return;
                _plannedRideCount = value;
                RaisePropertyChanged(nameof(PlannedRideCount));
            }
        }

        public int PlannedRideDeletedCount
        {
            get => _plannedRideDeletedCount;
            protected set
            {
                if (_plannedRideDeletedCount == value)
                    return;
                _plannedRideDeletedCount = value;
                RaisePropertyChanged(nameof(PlannedRideDeletedCount));
            }
        }

        public PlannedRide SelectedPlannedRide
        {
            get => _selectedPlannedRide;
            set
            {
                if (Equals(_selectedPlannedRide, value))
                    return;

                _selectedPlannedRide = value;
                RaisePropertyChanged(nameof(SelectedPlannedRide));
            }
        }

        public string PlannedRideDataStatus
        {
            get => _plannedRideDataStatus;
            protected set
            {
                if (string.Equals(_plannedRideDataStatus, value))
                    return;

                _plannedRideDataStatus = value;
                RaisePropertyChanged(nameof(PlannedRideDataStatus));
            }
        }

        #endregion PlannedRide Properties

        #region Geofence Properties

        /// <summary>
        /// Filled by AddGeofences, which follows the same pattern as the other repository loaders.
        /// </summary>
        public ObservableCollection<Geofence> Geofences
        {
            get => _geofences;
            protected set
            {
                if (Equals(_geofences, value))
                    return;

                _geofences = value;
                RaisePropertyChanged(nameof(Geofences));
            }
        }

        public int GeofenceCount
        {
            get => _geofenceCount;
            protected set
            {
                if (_geofenceCount == value)
                    return;
                _geofenceCount = value;
                RaisePropertyChanged(nameof(GeofenceCount));
            }
        }

        public int GeofenceDeletedCount
        {
            get => _geofenceDeletedCount;
            protected set
            {
                if (_geofenceDeletedCount == value)
                    return;
                _geofenceDeletedCount = value;
                RaisePropertyChanged(nameof(GeofenceDeletedCount));
            }
        }

        public Geofence SelectedGeofence
        {
            get => _selectedGeofence;
            set
            {
                if (Equals(_selectedGeofence, value))
                    return;

                _selectedGeofence = value;
                RaisePropertyChanged(nameof(SelectedGeofence));
            }
        }

        public string GeofenceDataStatus
        {
            get => _geofenceDataStatus;
            protected set
            {
                if (string.Equals(_geofenceDataStatus, value))
                    return;

                _geofenceDataStatus = value;
                RaisePropertyChanged(nameof(GeofenceDataStatus));
            }
        }

        #endregion Geofence Properties

        #region Collection Properties

        /// <summary>
        /// Filled from ICollectionRepository rather than a generic IRepository, but loaded and
        /// counted the same way as the others.
        /// </summary>
        public ObservableCollection<Collection> Collections
        {
            get => _collections;
            protected set
            {
                if (Equals(_collections, value))
                    return;

                _collections = value;
                RaisePropertyChanged(nameof(Collections));
            }
        }

        public int CollectionCount
        {
            get => _collectionCount;
            protected set
            {
                if (_collectionCount == value)
                    return;
                _collectionCount = value;
                RaisePropertyChanged(nameof(CollectionCount));
            }
        }

        public int CollectionDeletedCount
        {
            get => _collectionDeletedCount;
            protected set
            {
                if (_collectionDeletedCount == value)
                    return;
                _collectionDeletedCount = value;
                RaisePropertyChanged(nameof(CollectionDeletedCount));
            }
        }

        public Collection SelectedCollection
        {
            get => _selectedCollection;
            set
            {
                if (Equals(_selectedCollection, value))
                    return;

                _selectedCollection = value;
                RaisePropertyChanged(nameof(SelectedCollection));
            }
        }

        public string CollectionDataStatus
        {
            get => _collectionDataStatus;
            protected set
            {
                if (string.Equals(_collectionDataStatus, value))
                    return;

                _collectionDataStatus = value;
                RaisePropertyChanged(nameof(CollectionDataStatus));
            }
        }

        #endregion Collection Properties

        /// <summary>
        /// Loads every data kind in sequence, each awaited before the next starts, so the log lines
        /// appear in a fixed order. That order is sync dates, vehicles, generators, a blank spacer,
        /// then active and deleted counts for recordings, waypoints, planned rides, geofences and
        /// collections. Auth state is not part of this pass; it is loaded only through the
        /// AuthState command.
        /// </summary>
        public override async Task OnAppearing()
        {
            var status = new StringBuilder();
            status.AppendLine("Loading all local data ...");
            // Publishing after every step lets the page show partial progress. Each published
            // string differs from the last because the builder only grows, so the setter always
            // notifies.
            AppDataStatus = status.ToString();

            // get synchronization data
            GetSynchronizationData();
            // With no configuration this reports 1, because it counts the placeholder entry rather
            // than a real sync record.
            status.AppendLine(string.Format(" - lastsync = '{0}'", LastSynchronizedDates.Count));
            AppDataStatus = status.ToString();

            // get vehicles
            await GetVehicles();
            // Vehicles and generators report only a total, while the later loaders return their
            // own active and deleted count lines.
            status.AppendLine(string.Format(" - vehicles = '{0}'", Vehicles.Count));
            AppDataStatus = status.ToString();

            // get generators
            await GetGenerators();
            status.AppendLine(string.Format(" - generators = '{0}'", Generators.Count));
            AppDataStatus = status.ToString();

            // spacer
            status.AppendLine(" ");

            // get ride recordings
            var resultOfRideRecordings = await GetRideRecordings();
            // The returned text already ends in a line break, so AppendLine adds a blank line
            // after each block.
            status.AppendLine(resultOfRideRecordings);
            AppDataStatus = status.ToString();

            // get waypoints
            var resultOfWaypoints = await GetWaypoints();
            status.AppendLine(resultOfWaypoints);
            AppDataStatus = status.ToString();

            // get planned rides
            var resultOfPlannedRides = await GetPlannedRides();
            status.AppendLine(resultOfPlannedRides);
            AppDataStatus = status.ToString();

            // get geofences
            var resultOfGeofences = await AddGeofences();
            status.AppendLine(resultOfGeofences);
            AppDataStatus = status.ToString();

            // get collections
            var resultOfCollections = await GetCollections();
            status.AppendLine(resultOfCollections);
            AppDataStatus = status.ToString();

            // The final marker shows that every loader finished. An exception from an earlier
            // awaited step leaves the method before this line, so the log would end without it.
            status.AppendLine("... data load complete.");
            AppDataStatus = status.ToString();
        }

        /// <summary>
        /// Copies the auth service's cached state, authenticated user and current user into
        /// bindable properties. It then fetches a fresh state and appends a warning line if the two
        /// disagree. It returns only text lines; the properties are its other output, read
        /// afterwards by the AuthState command branch.
        /// </summary>
        protected async Task<string> GetCurrentAuthState()
        {
            var result = new StringBuilder();

            AuthenticationState = authStateService.CurrentState;
            CurrentAuthenticatedUser = authStateService.CurrentAuthenticatedUser;
            User = authStateService.CurrentUser;

            // Expiry is checked only when there is an authenticated user. Otherwise
            // HasTokenExpired becomes null, so the page can tell "no user" apart from "not
            // expired".
            if (CurrentAuthenticatedUser != null)
                HasTokenExpired = authClient.HasTokenExpired(CurrentAuthenticatedUser.AccessToken);
            else
                HasTokenExpired = null;

            result.AppendLine(string.Format(" - authstate = '{0}'", AuthenticationState));

#pragma warning disable CS0618 // Type or member is obsolete
            var freshState = (await authStateService.Get()).CurrentState();
#pragma warning restore CS0618 // Type or member is obsolete
            // For example, if the cached state and the fresh call report different states, the
            // result gains a WARNING line naming both values.
            if (freshState != AuthenticationState)
            {
                result.AppendLine(string.Format(" -- WARNING: CurrentAuthState reports '{0}', however a fresh GET returns '{1}'!", AuthenticationState, freshState));
            }

            return result.ToString();
        }

        /// <summary>
        /// Rebuilds LastSynchronizedDates as one display line per entry in the configuration's
        /// LastSynchronizedIndividual dictionary. When there is no configuration, it adds a single
        /// placeholder line instead. An existing configuration with an empty dictionary yields an
        /// empty list, not the placeholder.
        /// </summary>
        protected void GetSynchronizationData()
        {
            LastSynchronizedDates.Clear();

            var config = configurationService.CurrentConfiguration;

            if (config != null)
            {
                // The keys are copied into a list first, and each value is then looked up by key
                // in the dictionary.
                var individualSyncKeys = config.LastSynchronizedIndividual.Keys.ToList();
                foreach (var individualSyncKey in individualSyncKeys)
                {
                    // This strips the namespace prefix, e.g. "DalleVik.Portable.Models.Vehicle"
                    // becomes "Vehicle". Keys outside that namespace keep their full name.
                    var individualSyncKeyAlias = individualSyncKey.Replace("DalleVik.Portable.Models.", string.Empty);
                    // Each line reads 'alias' last sync: value, with the stored value formatted by
                    // its own ToString.
                    LastSynchronizedDates.Add(string.Format("'{0}' last sync: {1}", individualSyncKeyAlias, config.LastSynchronizedIndividual[individualSyncKey]));
                }
            }
            else
            {
                LastSynchronizedDates.Add("NO SYNC RECORDS FOUND");
            }
        }

        /// <summary>
        /// Orders vehicles for display in two passes. Vehicles that are not soft-deleted come
        /// first, then the soft-deleted ones are appended in repository order, so every vehicle
        /// still appears once. A null result from the repository yields no vehicles.
        /// </summary>
        protected async Task GetVehicles()
        {
            var vehicles = new List<Vehicle>();

            Vehicles.Clear();

            var allVehicles = await vehicleRepository.GetAll(false);

            if (allVehicles != null)
            {
                // Sorting descending on a bool puts true before false. Example: A has
                // ConnectedVehicleData, B only VehicleData, and C neither but the newest
                // CreationDate; the order is A, B, C.
                vehicles.AddRange(allVehicles
                    .Where(v => v.IsSoftDeleted == false)
                    .OrderByDescending(a => a.ConnectedVehicleData != null)
                    .ThenByDescending(a => a.VehicleData != null)
                    .ThenByDescending(a => a.CreationDate));
            }

            // add any remaining unique vehicles that were filtered out above
            foreach (var vehicle in allVehicles ?? Enumerable.Empty<Vehicle>())
            {
                // Only entries whose Guid is not yet in the list are added. With unique Guids
                // these are exactly the soft-deleted vehicles filtered out above, now placed last.
                if (!vehicles.Any(a => a.Guid == vehicle.Guid))
                    vehicles.Add(vehicle);
            }

            // When nothing was found, the list stays cleared but VehicleCount and SelectedVehicle
            // keep the values from any earlier load.
            if (vehicles.Any())
            {
                Vehicles.AddRange(vehicles);
                VehicleCount = Vehicles.Count;
                SelectedVehicle = Vehicles.FirstOrDefault();
            }
        }

        /// <summary>
        /// Converts every equipment item that is an Equipment instance into a Generator. Items of
        /// other IGarageable types are skipped and not counted. Each generator gets a fresh, empty
        /// ConnectedGeneratorData before it is shown.
        /// </summary>
        protected async Task GetGenerators()
        {
            var generators = new List<Generator>();

            Generators.Clear();

            // The service result is copied into a new list before iterating.
            var allEquipment = new List<IGarageable>(await equipmentService.GetAllEquipment());
            foreach (var equipment in allEquipment)
            {
                if (equipment is Equipment e)
                {
                    var generator = Generator.Parse(e);
                    generator.ConnectedDataProperties = new ConnectedGeneratorData();
                    generators.Add(generator);
                }
            }

            // As with vehicles, an empty result leaves GeneratorCount and SelectedGenerator as
            // they were.
            if (generators.Any())
            {
                Generators.AddRange(generators);
                GeneratorCount = Generators.Count;
                SelectedGenerator = Generators.FirstOrDefault();
            }
        }

        /// <summary>
        /// Loads stored recordings, then places rides in progress in front of them. It counts
        /// active versus soft-deleted entries, selects the first one and returns two report lines
        /// for the OnAppearing log.
        /// </summary>
        protected async Task<string> GetRideRecordings()
        {
            var result = new StringBuilder();

            RideRecordings.Clear();

            RideRecordings.AddRange(await rideRecordingRepo.GetAll(true));

            // inject current ride recording
            if (rideRecordingStateService.CurrentRides.Any())
            {
                // Only current rides whose Name contains StringResources.CurrentText are injected.
                var currentRides = rideRecordingStateService.CurrentRides
                    .Where(c => c.Name.Contains(StringResources.CurrentText));

                foreach (var currentRide in currentRides)
                {
                    // A ride already stored under the same Guid is not added twice. Each inserted
                    // ride goes to index 0, so several current rides end up in reverse order:
                    // inserting R1 then R2 leaves R2, R1, followed by the stored recordings.
                    if (!RideRecordings.Any(c => c.Guid.Equals(currentRide.Guid)))
                        RideRecordings.Insert(0, currentRide);
                }
            }

            // Example: 5 recordings with 2 flagged IsSoftDeleted give 3 active and 2 deleted.
            RideRecordingCount = RideRecordings.Count(a => a.IsSoftDeleted == false);
            RideRecordingDeletedCount = RideRecordings.Count(a => a.IsSoftDeleted == true);

            // This is null when the list is empty, which makes the details command show its "no
            // RideRecording specified" line.
            SelectedRideRecording = RideRecordings.FirstOrDefault();

            result.AppendLine(string.Format(" - rideRecordings.activeCount = '{0}'", RideRecordingCount));
            result.AppendLine(string.Format(" - rideRecordings.deletedCount = '{0}'", RideRecordingDeletedCount));

            return result.ToString();
        }

        /// <summary>
        /// Same steps as GetRideRecordings without the injection: clear, refill from the
        /// repository, count active and soft-deleted entries, select the first and return the two
        /// report lines.
        /// </summary>
        protected async Task<string> GetWaypoints()
        {
            var result = new StringBuilder();

            Waypoints.Clear();

            Waypoints.AddRange(await waypointRepo.GetAll(true));

            WaypointCount = Waypoints.Count(a => a.IsSoftDeleted == false);
            WaypointDeletedCount = Waypoints.Count(a => a.IsSoftDeleted == true);

            // The first entry may be a soft-deleted one, since the list is neither filtered nor
            // sorted.
            SelectedWaypoint = Waypoints.FirstOrDefault();

            result.AppendLine(string.Format(" - waypoints.activeCount = '{0}'", WaypointCount));
            result.AppendLine(string.Format(" - waypoints.deletedCount = '{0}'", WaypointDeletedCount));

            return result.ToString();
        }

        /// <summary>
        /// Follows the GetWaypoints pattern, using the V2 planned ride repository.
        /// </summary>
        protected async Task<string> GetPlannedRides()
        {
            var result = new StringBuilder();

            PlannedRides.Clear();

            PlannedRides.AddRange(await plannedRideRepo.GetAll(true));

            PlannedRideCount = PlannedRides.Count(a => a.IsSoftDeleted == false);
            PlannedRideDeletedCount = PlannedRides.Count(a => a.IsSoftDeleted == true);

            SelectedPlannedRide = PlannedRides.FirstOrDefault();

            result.AppendLine(string.Format(" - plannedRides.activeCount = '{0}'", PlannedRideCount));
            result.AppendLine(string.Format(" - plannedRides.deletedCount = '{0}'", PlannedRideDeletedCount));

            return result.ToString();
        }

        /// <summary>
        /// Follows the GetWaypoints pattern for geofences; OnAppearing calls it under this name.
        /// </summary>
        protected async Task<string> AddGeofences()
        {
            var result = new StringBuilder();

            Geofences.Clear();

            Geofences.AddRange(await geofenceRepo.GetAll(true));

            GeofenceCount = Geofences.Count(a => a.IsSoftDeleted == false);
            GeofenceDeletedCount = Geofences.Count(a => a.IsSoftDeleted == true);

            SelectedGeofence = Geofences.FirstOrDefault();

            result.AppendLine(string.Format(" - geofences.activeCount = '{0}'", GeofenceCount));
            result.AppendLine(string.Format(" - geofences.deletedCount = '{0}'", GeofenceDeletedCount));

            return result.ToString();
        }

        /// <summary>
        /// Follows the GetWaypoints pattern for collections.
        /// </summary>
        protected async Task<string> GetCollections()
        {
            var result = new StringBuilder();

            Collections.Clear();

            Collections.AddRange(await collectionRepo.GetAll(true));

            CollectionCount = Collections.Count(a => a.IsSoftDeleted == false);
            CollectionDeletedCount = Collections.Count(a => a.IsSoftDeleted == true);

            SelectedCollection = Collections.FirstOrDefault();

            result.AppendLine(string.Format(" - collections.activeCount = '{0}'", CollectionCount));
            result.AppendLine(string.Format(" - collections.deletedCount = '{0}'", CollectionDeletedCount));

            return result.ToString();
        }

        /// <summary>
        /// Because this property is expression-bodied, every read builds a new CommandEx. The
        /// parameter is split at its first period into a section name and a meta key. For example,
        /// "Vehicle.FCS" becomes section "Vehicle" with meta key "FCS", and "A.B.C" becomes "A"
        /// with "B.C". Each section branch shows or hides one detail text, and any text produced is
        /// also copied to the clipboard.
        /// </summary>
        public CommandEx GetDetailsCommand => new CommandEx(
            async param =>
            {
                var result = new StringBuilder();

                // The parameter must be non-null, because ToString is called on it directly. A
                // non-string parameter is used through its ToString text.
                var paramString = param.ToString();
                var metaKey = string.Empty;

                if (paramString.Contains('.'))
                {
                    var periodIndex = paramString.IndexOf('.');

                    metaKey = paramString.Substring(periodIndex + 1);
                    paramString = paramString.Substring(0, periodIndex);
                }

                // A section name that matches no case leaves result empty, so nothing is shown or
                // copied.
                switch (paramString)
                {
                    case "AuthState":
                        // This replaces the whole load log in AppDataStatus with the auth summary.
                        // It also sets the auth properties read just below.
                        var authState = await GetCurrentAuthState();
                        AppDataStatus = authState;

                        result.AppendLine(string.Format("AuthenticationState= '{0}'", AuthenticationState));

                        // Token and expiry lines are added only when an authenticated user exists.
                        // Otherwise only the state line is produced and copied.
                        if (CurrentAuthenticatedUser != null)
                        {
                            result.AppendLine("AccessToken= '" + CurrentAuthenticatedUser.AccessToken + "'");
                            result.AppendLine("RefreshToken= '" + CurrentAuthenticatedUser.RefreshToken + "'");
                            result.AppendLine(string.Format("HasTokenExpired= '{0}'", HasTokenExpired));
                        }
                        break;

                    #region Vehicle Commands

                    case "Vehicle":
                    case "Vehicle.FCS":
                        // this button behaves like a toggle between having and not having vehicle data
                        if (!string.IsNullOrEmpty(VehicleDataStatus))
                        {
                            // Hiding leaves result empty, so the clipboard is not touched on this
                            // press.
                            VehicleDataStatus = string.Empty;
                            break;
                        }

                        // The meta key picks the vehicle detail mode: empty for the JSON dump, or
                        // "FCS" for feature data.
                        result.AppendLine(await ParseVehicleDetails(SelectedVehicle, metaKey));

                        VehicleDataStatus = result.ToString();
                        break;

                    #endregion Vehicle Commands

                    #region Generator Commands

                    case "Generator":
                        // this button behaves like a toggle between having and not having generator data
                        if (!string.IsNullOrEmpty(GeneratorDataStatus))
                        {
                            GeneratorDataStatus = string.Empty;
                            break;
                        }

                        // With no selection, the Parse method returns an error line, which is then
                        // shown and copied like normal details.
                        result.AppendLine(ParseGeneratorDetails(SelectedGenerator));

                        GeneratorDataStatus = result.ToString();
                        break;

                    #endregion Generator Commands

                    #region RideRecording Commands

                    case "RideRecording":
                        // this button behaves like a toggle between having and not having ride recording data
                        if (!string.IsNullOrEmpty(RideRecordingDataStatus))
                        {
                            RideRecordingDataStatus = string.Empty;
                            break;
                        }

                        // A null selection comes through as the error line from
                        // ParseRideRecordingDetails rather than an exception.
                        result.AppendLine(ParseRideRecordingDetails(SelectedRideRecording));

                        RideRecordingDataStatus = result.ToString();
                        break;

                    #endregion RideRecording Commands

                    #region Waypoint Commands

                    case "Waypoint":
                        // this button behaves like a toggle between having and not having waypoint data
                        if (!string.IsNullOrEmpty(WaypointDataStatus))
                        {
                            WaypointDataStatus = string.Empty;
                            break;
                        }

                        result.AppendLine(ParseWaypointDetails(SelectedWaypoint));

                        WaypointDataStatus = result.ToString();
                        break;

                    #endregion Waypoint Commands

                    #region PlannedRide Commands

                    case "PlannedRide":
                        // this button behaves like a toggle between having and not having plannedRide data
                        if (!string.IsNullOrEmpty(PlannedRideDataStatus))
                        {
                            PlannedRideDataStatus = string.Empty;
                            break;
                        }

                        result.AppendLine(ParsePlannedRideDetails(SelectedPlannedRide));

                        PlannedRideDataStatus = result.ToString();
                        break;

                    #endregion PlannedRide Commands

                    #region Geofence Commands

                    case "Geofence":
                        // this button behaves like a toggle between having and not having geofence data
                        if (!string.IsNullOrEmpty(GeofenceDataStatus))
                        {
                            GeofenceDataStatus = string.Empty;
                            break;
                        }

                        result.AppendLine(ParseGeofenceDetails(SelectedGeofence));

                        GeofenceDataStatus = result.ToString();
                        break;

                    #endregion Geofence Commands

                    #region Collection Commands

                    case "Collection":
                        // this button behaves like a toggle between having and not having collection data
                        if (!string.IsNullOrEmpty(CollectionDataStatus))
                        {
                            CollectionDataStatus = string.Empty;
                            break;
                        }

                        result.AppendLine(ParseCollectionDetails(SelectedCollection));

                        CollectionDataStatus = result.ToString();
                        break;

                        #endregion Collection Commands
                }

                // Only non-empty text is copied; toggle-off presses and unknown sections produce
                // none. The clipboard write is not awaited, so the command finishes without
                // waiting for it.
                if (!string.IsNullOrEmpty(result.ToString()))
                {
                    // copy onto the clipboard 
                    Clipboard.SetTextAsync(result.ToString()).Forget();
                }
            });

        /// <summary>
        /// Always starts with the VIN and name lines, then the meta key chooses the rest. An empty
        /// key adds a JSON dump of the vehicle, "FCS" in any letter case adds feature availability
        /// from the FCS service, and any other key adds nothing more. A null vehicle returns a
        /// single error line.
        /// </summary>
        private async Task<string> ParseVehicleDetails(Vehicle vehicle, string metaKey)
        {
            if (vehicle == null)
                return "Error - no Vehicle specified";

            var result = new StringBuilder();

            result.AppendLine("Vehicle: '" + vehicle.Vin + "'");
            result.AppendLine(" - name = '" + vehicle.Name + "'");

            if (string.IsNullOrEmpty(metaKey))
            {
                // since we're only displaying data to an end-user, we want to clear out certain
                // properties which are either extraneous or monopolize the clipboard 
                var clone = JsonConvert.DeserializeObject<Vehicle>(JsonConvert.SerializeObject(vehicle));
                if (clone.ConnectedVehicleData?.Locations != null)
                {
                    clone.ConnectedVehicleData.Locations.Clear();
                }
                var source = JsonConvert.SerializeObject(clone);
                result.AppendLine(" - source = '" + source + "'");
            }
            else if (metaKey.Equals("FCS", StringComparison.InvariantCultureIgnoreCase))
            {
                // dynamically grab all FCS features for this vehicle
                if (string.IsNullOrEmpty(vehicle.Vin))
                {
                    // Without a VIN, the FCS service is not called at all.
                    result.AppendLine("ERROR: VIN is required for FCS data.");
                }
                else
                {
                    var featureData = await fcsService.GetFeaturesByVin(vehicle.Vin, true);

                    // A null response or null Items gives the "No FCSFeatures returned!" line. An
                    // empty Items list gives no feature lines at all.
                    if (featureData?.Items != null)
                    {
                        foreach (var item in featureData.Items)
                        {
                            result.AppendLine(" - features for '" + item.Name + "':");
                            foreach (var feature in item.Features)
                            {
                                result.AppendLine(string.Format("  - '{0}' isAvailable = '{1}'", feature.Name, feature.IsAvailable));
                            }
                        }
                    }
                    else
                    {
                        result.AppendLine(" - No FCSFeatures returned!");
                    }
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// Writes the Guid, name and full JSON of the generator, including the empty
        /// ConnectedGeneratorData set by GetGenerators.
        /// </summary>
        private string ParseGeneratorDetails(Generator generator)
        {
            if (generator == null)
                return "Error - no Generator specified";

            var result = new StringBuilder();

            var source = JsonConvert.SerializeObject(generator);

            result.AppendLine(string.Format("Generator: '{0}'", generator.Guid));
            result.AppendLine(" - name = '" + generator.Name + "'");
            result.AppendLine(" - source = '" + source + "'");

            return result.ToString();
        }

        /// <summary>
        /// Unlike the vehicle, the recording is serialized whole with nothing removed. DeletionDate
        /// goes through string.Format, so a null value would print as empty quotes.
        /// </summary>
        private string ParseRideRecordingDetails(RideRecording rideRecording)
        {
            if (rideRecording == null)
                return "Error - no RideRecording specified";

            var result = new StringBuilder();

            var source = JsonConvert.SerializeObject(rideRecording);

            result.AppendLine("RideRecording: '" + rideRecording.Name + "'");
            result.AppendLine(" - vin = '" + rideRecording.Vin + "'");
            result.AppendLine(string.Format(" - deletionDate = '{0}'", rideRecording.DeletionDate));
            result.AppendLine(" - source = '" + source + "'");

            return result.ToString();
        }

        /// <summary>
        /// Identifies the waypoint by GuidKey rather than Guid, then adds its deletion date and
        /// full JSON.
        /// </summary>
        private string ParseWaypointDetails(Waypoint waypoint)
        {
            if (waypoint == null)
                return "Error - no Waypoint specified";

            var result = new StringBuilder();

            var source = JsonConvert.SerializeObject(waypoint);

            result.AppendLine("Waypoint: '" + waypoint.Name + "'");
            result.AppendLine(" - guid = '" + waypoint.GuidKey + "'");
            result.AppendLine(string.Format(" - deletionDate = '{0}'", waypoint.DeletionDate));
            result.AppendLine(" - source = '" + source + "'");

            return result.ToString();
        }

        /// <summary>
        /// Same layout as ParseWaypointDetails, for the V2 planned ride type.
        /// </summary>
        private string ParsePlannedRideDetails(PlannedRide plannedRide)
        {
            if (plannedRide == null)
                return "Error - no PlannedRide specified";

            var result = new StringBuilder();

            var source = JsonConvert.SerializeObject(plannedRide);

            result.AppendLine("PlannedRide: '" + plannedRide.Name + "'");
            result.AppendLine(" - guid = '" + plannedRide.GuidKey + "'");
            result.AppendLine(string.Format(" - deletionDate = '{0}'", plannedRide.DeletionDate));
            result.AppendLine(" - source = '" + source + "'");

            return result.ToString();
        }

        /// <summary>
        /// Same layout as ParseWaypointDetails, for geofences.
        /// </summary>
        private string ParseGeofenceDetails(Geofence geofence)
        {
            if (geofence == null)
                return "Error - no Geofence specified";

            var result = new StringBuilder();

            var source = JsonConvert.SerializeObject(geofence);

            result.AppendLine("Geofence: '" + geofence.Name + "'");
            result.AppendLine(" - guid = '" + geofence.GuidKey + "'");
            result.AppendLine(string.Format(" - deletionDate = '{0}'", geofence.DeletionDate));
            result.AppendLine(" - source = '" + source + "'");

            return result.ToString();
        }

        /// <summary>
        /// Same layout as ParseWaypointDetails, for collections.
        /// </summary>
        private string ParseCollectionDetails(Collection collection)
        {
            if (collection == null)
                return "Error - no Collection specified";

            var result = new StringBuilder();

            var source = JsonConvert.SerializeObject(collection);

            result.AppendLine("Collection: '" + collection.Name + "'");
            result.AppendLine(" - guid = '" + collection.GuidKey + "'");
            result.AppendLine(string.Format(" - deletionDate = '{0}'", collection.DeletionDate));
            result.AppendLine(" - source = '" + source + "'");

            return result.ToString();
        }

        /// <summary>
        /// Delegates entirely to the wipeout service and does not reload any of the lists. The page
        /// keeps showing the old data until OnAppearing runs again.
        /// </summary>
        public CommandEx RemoveUserGeneratedContentCommand => new CommandEx(async param =>
        {
            await wipeoutService.RemoveUserGeneratedContent();
        });
    }
}
