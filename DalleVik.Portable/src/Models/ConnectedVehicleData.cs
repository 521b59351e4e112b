/*
 * Holds the change-notifying state of one connected vehicle: recorded locations, telemetry,
 * health, alerts, security and privacy settings, the access policy, RideCommandPlus subscriptions,
 * eligible remote command codes and telematics wake state. Most setters return early when the new
 * value Equals the current one. Otherwise they raise PropertyChanged for themselves and for the
 * computed properties that read them. Locations live in a ConcurrentBag that SetLocations and
 * AddLocations fill without duplicates, while RecordedLocations, LastRecordedLocation and the
 * timestamps read sorted snapshots of it. Eligible command codes map each code to its modifier
 * text, SerializedEligibleCommandCodes converts them to and from "code*modifier" strings, and the
 * ownership and permission checks read VehiclePolicy's owner grant and user grants.
 */
using Newtonsoft.Json;
using Polaris.ConnectedVehicle.Contracts;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models.ConnectedVehicle.RemoteOperations;
using DalleVik.Portable.Models.ConnectedVehicle.Telemetry;
using DalleVik.Portable.Models.ConnectedVehicle.VehicleSecurity;
using DalleVik.Portable.Models.RideCommandPlus;
using DalleVik.RemoteOperations.Models;
using DalleVik.RemoteOperations.Models.TcuPlatform;
using RoleService.Contracts;
using Splat;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace DalleVik.Portable.Models
{
    /// <summary>
    /// Raises its own PropertyChanged event through RaisePropertyChanged, and uses IEnableLogger so
    /// that Splat's this.Log() can report the errors caught in the location members.
    /// </summary>
    public class ConnectedVehicleData : ISecurityAwareConnectedData, IConnectedData, ITcuConnectedData, IEnableLogger, INotifyPropertyChanged
    {
            
            private bool showDebugInfo = false;

            private string _locationSnapshotPath;
            [JsonIgnore]
            [JsonProperty(Required = Required.Default)]
            public ConcurrentBag<ConnectedVehicleLocation> Locations
            {
                get { return _ConnectedVehicleLocation; }
                // Replacing the bag notifies every location-derived property, including
                // LocationTimeStamp and TimeStamp, which NotifyLocationPropertyChanges does not
                // raise.
                private set
                {
                    if (Equals(Locations, value))
                        return;

                    _ConnectedVehicleLocation = value;
                    RaisePropertyChanged(nameof(SerializedLastRecordedVehicleLocation));
                    RaisePropertyChanged(nameof(RecordedLocations));
                    RaisePropertyChanged(nameof(LastRecordedLocation));
                    RaisePropertyChanged(nameof(LocationTimeStamp));
                    RaisePropertyChanged(nameof(TimeStamp));
                    RaisePropertyChanged(nameof(Locations));
                }
            }
            /// <summary>
            /// Two locations count as the same when the location type's own Equals says so.
            /// AddLocations and SetLocations use this comparer to keep duplicates out of the bag.
            /// </summary>
            private IEqualityComparer<ConnectedVehicleLocation> locationComparer =
                                    new DelegateEqualityComparer<ConnectedVehicleLocation>(
                                        (a, b) => a.Equals(b), g => g.GetHashCode()
                                    );

            /// <summary>
            /// Starts empty rather than null, so the getters that enumerate it work before any
            /// location arrives.
            /// </summary>
            private ConcurrentBag<ConnectedVehicleLocation> _ConnectedVehicleLocation = new ConcurrentBag<ConnectedVehicleLocation>();

            public string LocationSnapshotPath
            {
                get { return _locationSnapshotPath; }
                set
                {
                    if (string.Equals(_locationSnapshotPath, value))
                        return;

                    _locationSnapshotPath = value;
                    RaisePropertyChanged();
                }
            }
            private Address _Address;
            public Address Address
            {
                get { return _Address; }
                set
                {
                    if (Equals(_Address, value))
                        return;

                    _Address = value;
                    RaisePropertyChanged();
                }
            }
            private VehicleTelemetry _Telemetry;
            public VehicleTelemetry Telemetry
            {
                get { return _Telemetry; }
                set
                {
                    // Replacing telemetry also notifies ConnectedTelemetryProperties, which is a
                    // view of the same field.
                    if (Equals(Telemetry, value))
                        return;

                    _Telemetry = value;
                    RaisePropertyChanged(nameof(ConnectedTelemetryProperties));
                    RaisePropertyChanged();
                }
            }
            private ModelHealthSet _ModelHealthSet;
            public ModelHealthSet ModelHealthSet
            {
                get { return _ModelHealthSet; }
                set
                {
                    if (Equals(ModelHealthSet, value))
                        return;

                    _ModelHealthSet = value;
                    RaisePropertyChanged();
                }
            }
            public DateTime? TimeStamp
            {
                // The comparison of two nullables is false when either side is null, and
                // TelemetryTimeStamp is then returned. So a location time of 10:05 with no
                // telemetry time gives null, while 10:05 against 10:00 gives 10:05.
                get
                {
                    // both have a location time, so we should return the later of either of them
                    return (LocationTimeStamp > TelemetryTimeStamp)
                        ? LocationTimeStamp
                        : TelemetryTimeStamp;
                }
            }
            /// <summary>
            /// The time of the newest location, or null when no location is recorded.
            /// </summary>
            public DateTime? LocationTimeStamp => LastRecordedLocation?.Time;
            public DateTime? TelemetryTimeStamp => this.LatestTimeStamp();
            /// <summary>
            /// The cast makes the call resolve against IConnectedData instead of against this
            /// property of the same name.
            /// </summary>
            public DateTime? OldestTimeStamp => ((IConnectedData)this).OldestTimeStamp();
            private List<ConnectedVehicleActiveAlert> _ActiveAlerts = new List<ConnectedVehicleActiveAlert>();
            public List<ConnectedVehicleActiveAlert> ActiveAlerts
            {
                get { return _ActiveAlerts; }
                set
                {
                    if (Equals(ActiveAlerts, value))
                        return;

                    _ActiveAlerts = value;
                    RaisePropertyChanged();
                }
            }
            private VehicleSecuritySettings _vehicleSecuritySettings;
            public VehicleSecuritySettings SecuritySettings
            {
                get { return _vehicleSecuritySettings; }
                set
                {
                    if (Equals(_vehicleSecuritySettings, value))
                        return;

                    _vehicleSecuritySettings = value;
                    RaisePropertyChanged();
                }
            }
            private VehiclePrivacySettings _vehiclePrivacySettings;
            public VehiclePrivacySettings VehiclePrivacySettings
            {
                get { return _vehiclePrivacySettings; }
                set
                {
                    if (Equals(_vehiclePrivacySettings, value))
                        return;

                    _vehiclePrivacySettings = value;
                    RaisePropertyChanged();
                }
            }

            private VehiclePolicyContract _vehiclePolicy;
            [JsonIgnore]
            public VehiclePolicyContract VehiclePolicy
            {
                get { return _vehiclePolicy; }
                set
                {
                    if (Equals(_vehiclePolicy, value))
                        return;

                    _vehiclePolicy = value;
                    RaisePropertyChanged();
                }
            }
            private VehicleIgnitionSecurityStatus _VehicleIgnitionSecurityStatus = VehicleIgnitionSecurityStatus.Empty;
            public VehicleIgnitionSecurityStatus IgnitionSecurityStatus
            {
                get { return _VehicleIgnitionSecurityStatus; }
                set
                {
                    if (Equals(_VehicleIgnitionSecurityStatus, value))
                        return;

                    _VehicleIgnitionSecurityStatus = value;
                    RaisePropertyChanged();
                }
            }
            private List<RcpSubscription> _rcpSubscriptions = new List<RcpSubscription>();

            public List<RcpSubscription> RideCommandPlusSubscriptions
            {
                get { return _rcpSubscriptions; }
                set
                {
                    if (Equals(RideCommandPlusSubscriptions, value))
                        return;

                    _rcpSubscriptions = value;
                    RaisePropertyChanged(nameof(HasValidRideCommandPlusSubscription));
                    RaisePropertyChanged(nameof(RideCommandPlusSubscriptionDaysBeforeExpiration));
                    RaisePropertyChanged();
                }
            }

            private IEnumerable<RemoteOperation> _vehicleRemoteOperations = new List<RemoteOperation>();
            [JsonIgnore]
            public IEnumerable<RemoteOperation> VehicleRemoteOperations
            {
                get { return _vehicleRemoteOperations; }
                private set
                {
                    if (Equals(VehicleRemoteOperations, value))
                        return;

                    _vehicleRemoteOperations = value;
                    RaisePropertyChanged();
                }
            }
            private bool _isPluginDeviceDisconnected = false;
            [JsonIgnore]
            public bool IsPluginDeviceDisconnected
            {
                get { return _isPluginDeviceDisconnected; }
                set
                {
                    if (_isPluginDeviceDisconnected == value)
                        return;

                    _isPluginDeviceDisconnected = value;
                    RaisePropertyChanged();
                }
            }


            /// <summary>
            /// Reading gives the location with the latest Time, or null when the bag is empty.
            /// </summary>
            public ConnectedVehicleLocation SerializedLastRecordedVehicleLocation
            {
                get { return Locations.OrderByDescending(a => a.Time).FirstOrDefault(); }
                set
                {
                    // A non-null value is appended directly, without the duplicate check that
                    // AddLocations makes, so setting the same location twice stores it twice. A
                    // null value only raises the notification.
                    if (value != null)
                    {
                        Locations.Add(value);
                        NotifyLocationPropertyChanges();
                    }
                    RaisePropertyChanged();
                }
            }
            /// <summary>
            /// Builds a fresh list on each read, with one "code*modifier" string per dictionary
            /// entry; the code part is the enum value's ToString text.
            /// </summary>
            public List<string> SerializedEligibleCommandCodes
            {
                get
                {
                    var serializedVehicleCommandCode = new List<string>();

                    foreach (var item in EligibleCommandCodes)
                    {
                        var key = item.Key;
                        var value = item.Value;
                        var keyValue = $"{key}*{value}";

                        serializedVehicleCommandCode.Add(keyValue);
                    }

                    return serializedVehicleCommandCode;
                }
                set
                {
                    if (Equals(SerializedEligibleCommandCodes, value))
                    {
                        return;
                    }

                    // Each entry must contain '*' and is split at its first occurrence, so "A*b*c"
                    // gives key "A" and modifier "b*c". The key must parse as a
                    // VehicleCommandCodes name or number, and an entry that starts with '*' has an
                    // empty key and is skipped. Entries are added to the existing dictionary,
                    // where Add throws on a key that is already present.
                    foreach (var item in value)
                    {
                        string key = item.Substring(0, item.IndexOf('*'));
                        string val = item.Substring(item.IndexOf('*') + 1);

                        if (!(String.IsNullOrEmpty(key)))
                        {
                            EligibleCommandCodes.Add(Enum.Parse<VehicleCommandCodes>(key), val);
                        }
                    }
                    RaisePropertyChanged();
                }

            }
            [JsonIgnore]
            public IConnectedLocation LastRecordedLocation
            {
                // RecordedLocations is sorted newest first, so this is the latest location, or
                // null when there is none.
                get { return RecordedLocations?.FirstOrDefault(); }
            }
            [JsonIgnore]
            public IEnumerable<IConnectedLocation> RecordedLocations
            {
                get
                {
                    // A new list is built on every read, so callers get a snapshot that later
                    // changes to the bag do not alter.
                    var list = new List<IConnectedLocation>();

                    try
                    {
                        // Null entries are dropped, then the rest are sorted by Time with the
                        // newest first.
                        var locations = Locations != null
                            ? Locations.Where(a => a != null).ToList()
                            : new List<ConnectedVehicleLocation>();

                        if (locations.Any())
                        {
                            list.AddRange(locations.OrderByDescending(x => x.Time));
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure is logged and the list is returned as built so far; nothing is
                        // thrown to the caller.
                        this.Log().Error(ex, "Error ordering Locations");
                    }

                    return list;
                }
            }
            [JsonIgnore]
            public IConnectedTelemetry ConnectedTelemetryProperties
            {
                get
                {
                    return Telemetry;
                }
                protected set
                {
                    if (Equals(ConnectedTelemetryProperties, value))
                        return;

                    // An IConnectedTelemetry that is not a VehicleTelemetry becomes null through
                    // the as cast. The Telemetry setter then raises notifications for both
                    // properties.
                    Telemetry = value as VehicleTelemetry;
                    RaisePropertyChanged();
                }
            }
            private bool? _hasOwner = null;

            /// <summary>
            /// Does this vehicle have an owner?
            /// Null indicates that we don't know if this is true or false yet.
            /// </summary>
            public bool? HasOwner
            {
                get { return _hasOwner; }
                set
                {
                    if (Equals(HasOwner, value))
                    {
                        return;
                    }
                    _hasOwner = value;
                    RaisePropertyChanged();
                }
            }
            public bool HasValidRideCommandPlusSubscription
            {
                get
                {
                    // Only the first subscription is checked. The result is true only when both
                    // period dates are set and UtcNow lies between them, bounds included; an empty
                    // list or a missing date gives false. For example, a period from yesterday to
                    // tomorrow is valid, but one that ended an hour ago is not.
                    var isValid = true;
                    var rcpSubscription = RideCommandPlusSubscriptions.FirstOrDefault();

                    DateTime current = DateTime.UtcNow;

                    if (rcpSubscription?.CurrentPeriodStartDate is null || rcpSubscription?.CurrentPeriodEndDate is null) { isValid = false; }
                    else if (rcpSubscription?.CurrentPeriodStartDate > current || rcpSubscription?.CurrentPeriodEndDate < current) { isValid = false; }

                    return isValid;
                }
            }
            public double RideCommandPlusSubscriptionDaysBeforeExpiration
            {
                get
                {
                    // -1 means there is no subscription. Otherwise the value is the signed,
                    // fractional number of days from UtcNow to the first subscription's end date:
                    // 1.5 for an end 36 hours ahead, and negative once the end has passed.
                    double daysBeforeExpiration = -1;

                    var rcpSubscription = RideCommandPlusSubscriptions.FirstOrDefault();
                    if (rcpSubscription != null)
                    {
                        DateTime current = DateTime.UtcNow;
                        // A missing end date falls back to DateTime.MinValue, which gives a very
                        // large negative day count.
                        DateTime end = rcpSubscription?.CurrentPeriodEndDate ?? DateTime.MinValue;
                        TimeSpan daysBetween = end - current;

                        daysBeforeExpiration = daysBetween.TotalDays;
                    }

                    return daysBeforeExpiration;
                }
            }


            public bool IsUserOwner(string userId)
            {
                // A null policy or an empty id gives false before any conversion. Otherwise userId
                // is converted to a MongoDB ObjectId, so it has to be a valid ObjectId string.
                // IsVehicleOwner, further down, compares the owner grant's RiderId text instead.
                return (VehiclePolicy != null) && !string.IsNullOrEmpty(userId) && VehiclePolicy.IsVehicleOwner(new MongoDB.Bson.ObjectId(userId));
            }

            /// <summary>
            /// AddEligibleCommandCode and RemoveEligibleCommandCode edit this dictionary in place
            /// and raise no PropertyChanged. Only replacing the whole dictionary through the setter
            /// notifies, and it notifies SerializedEligibleCommandCodes as well.
            /// </summary>
            [JsonIgnore]
            public Dictionary<VehicleCommandCodes, string> EligibleCommandCodes
            {
                get { return _eligibleCommandCodes; }
                protected set
                {
                    if (Equals(EligibleCommandCodes, value))
                        return;

                    _eligibleCommandCodes = value;
                    RaisePropertyChanged(nameof(SerializedEligibleCommandCodes));
                    RaisePropertyChanged();
                }
            }

            private RemoteWakeStates _tcuRemoteWakeState = RemoteWakeStates.Unknown;
            public RemoteWakeStates TcuRemoteWakeState
            {
                get { return _tcuRemoteWakeState; }
                set
                {
                    if (_tcuRemoteWakeState == value)
                        return;

                    _tcuRemoteWakeState = value;
                    RaisePropertyChanged();
                }
            }

            private RemoteWakeStateModifiers _tcuRemoteWakeStateModifier = RemoteWakeStateModifiers.None;
            public RemoteWakeStateModifiers TcuRemoteWakeStateModifier
            {
                get { return _tcuRemoteWakeStateModifier; }
                set
                {
                    if (_tcuRemoteWakeStateModifier == value)
                        return;

                    _tcuRemoteWakeStateModifier = value;
                    RaisePropertyChanged();
                }
            }

            /// <summary>
            /// Initialised empty so that lookups and additions work before any code is set.
            /// </summary>
            private Dictionary<VehicleCommandCodes, string> _eligibleCommandCodes = new Dictionary<VehicleCommandCodes, string>();

            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Goes through the protected ConnectedTelemetryProperties setter, so the same equality
            /// check and VehicleTelemetry cast apply.
            /// </summary>
            public void ApplyConnectedTelemetryValues(IConnectedTelemetry connectedTelemetry)
            {
                ConnectedTelemetryProperties = connectedTelemetry;
            }

            public bool SetLocations(List<ConnectedVehicleLocation> locations)
            {
                var changed = false;

                try
                {
                    // A null argument is treated as an empty list. Copying the list keeps later
                    // changes to the caller's list out of this method.
                    var tempLocations = locations != null
                        ? locations.ToList()
                        : new List<ConnectedVehicleLocation>();

                    // Works on a snapshot of the bag. ReplaceAndPreserveEqualItems is applied to
                    // that snapshot with the new list and locationComparer, and it returns whether
                    // anything changed.
                    var oldLocations = Locations.ToList();

                    changed = (oldLocations.ReplaceAndPreserveEqualItems(tempLocations, locationComparer));

                    if (changed)
                    {
                        // The bag is emptied and refilled from the snapshot, newest first, through
                        // AddLocations. AddLocations skips duplicates and raises the location
                        // notifications itself.
                        Locations.Clear();
                        AddLocations(oldLocations.OrderByDescending(a => a.Time).ToList());
                    }

                    if (changed)
                    {
                        NotifyLocationPropertyChanges();
                    }
                }

                catch (Exception ex)
                {
                    // Errors are logged rather than thrown, and the method returns whatever
                    // changed held at that point.
                    this.Log().Error(ex, "Error adding locations");
                }
                return changed;
            }

            /// <summary>
            /// A location is added only when locationComparer finds no match in the bag as it
            /// grows, so duplicates within the argument are also added once. Each check scans the
            /// whole bag. The argument must not be null, because the loop sits outside the try.
            /// </summary>
            public bool AddLocations(List<ConnectedVehicleLocation> locations)
            {
                var changed = false;

                foreach (var location in locations)
                {
                    // Each item has its own try, so a failing item is logged and the remaining
                    // items are still processed.
                    try
                    {
                        if (!Locations.Contains(location, locationComparer))
                        {
                            Locations.Add(location);
                            changed = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        this.Log().Error(ex, "Error adding location");
                    }
                }

                // Notifications go out once, after the loop, and only when at least one location
                // was added.
                if (changed)
                {
                    NotifyLocationPropertyChanges();
                }

                return changed;
            }

            /// <summary>
            /// Raises the four location-derived properties; LocationTimeStamp and TimeStamp are not
            /// raised here.
            /// </summary>
            private void NotifyLocationPropertyChanges()
            {
                RaisePropertyChanged(nameof(Locations));
                RaisePropertyChanged(nameof(RecordedLocations));
                RaisePropertyChanged(nameof(LastRecordedLocation));
                RaisePropertyChanged(nameof(SerializedLastRecordedVehicleLocation));
            }

            /// <summary>
            /// A code counts as supported exactly when it is a key of EligibleCommandCodes,
            /// whatever its modifier.
            /// </summary>
            public bool IsCommandCodeSupported(VehicleCommandCodes commandCode)
            {
                return EligibleCommandCodes.ContainsKey(commandCode);
            }

            /// <summary>
            /// An absent code returns the text "None", the same text AddEligibleCommandCode stores
            /// by default. Use IsCommandCodeSupported to tell the two cases apart.
            /// </summary>
            public string FindCommandModifier(VehicleCommandCodes commandCode)
            {
                var commandModifier = "None";

                if (EligibleCommandCodes.ContainsKey(commandCode))
                {
                    commandModifier = EligibleCommandCodes[commandCode];
                }

                return commandModifier;
            }

            public void AddEligibleCommandCode(VehicleCommandCodes commandCode, string modifier = "None")
            {
                // Undefined is never stored, so it never counts as supported.
                if (commandCode == VehicleCommandCodes.Undefined)
                    return;

                // A code is stored at most once, so the latest call decides its modifier.
                if (!EligibleCommandCodes.ContainsKey(commandCode))
                {
                    EligibleCommandCodes.Add(commandCode, modifier);
                }
                else // overwrite the existing value
                {
                    EligibleCommandCodes[commandCode] = modifier;
                }
            }

            public void RemoveEligibleCommandCode(VehicleCommandCodes commandCode)
            {
                // Undefined is ignored here too. Removing a code that is absent does nothing.
                if (commandCode == VehicleCommandCodes.Undefined)
                    return;

                if (EligibleCommandCodes.ContainsKey(commandCode))
                {
                    EligibleCommandCodes.Remove(commandCode);
                }
            }

            /// <summary>
            /// A policy without an owner grant denies every permission. Otherwise the rider's grant
            /// comes from GetUserGrant, and the result is true when any of its role grants reports
            /// the permission. A rider with no grant, or with a grant that has no role grants, gets
            /// false.
            /// </summary>
            public bool DoesRiderHavePermission(string riderId, string permission)
            {
                if (VehiclePolicy?.OwnerGrant == null)
                {
                    return false;
                }

                var userGrant = GetUserGrant(riderId);

                return userGrant?.RoleGrants != null && userGrant.RoleGrants.Any(roleGrant => roleGrant.HasPermission(permission));
            }

            public bool IsVehicleOwner(string riderId)
            {
                // True only for a non-empty riderId that matches a non-blank owner RiderId,
                // ignoring case, so "ABC" matches "abc".
                return !string.IsNullOrEmpty(riderId)
                    && VehiclePolicy?.OwnerGrant is not null
                    && !string.IsNullOrWhiteSpace(VehiclePolicy.OwnerGrant.RiderId)
                    && VehiclePolicy.OwnerGrant.RiderId.Equals(riderId.ToString(), StringComparison.OrdinalIgnoreCase);
            }

            /// <summary>
            /// The owner gets the OwnerGrant itself. Anyone else gets the first entry in
            /// OwnerGrant.UserGrants whose RiderId equals riderId, ignoring case. Null is returned
            /// when there is no owner grant, no UserGrants list or no match, which includes a null
            /// riderId.
            /// </summary>
            protected UserGrantContract GetUserGrant(string riderId)
            {
                if (VehiclePolicy?.OwnerGrant == null)
                {
                    return null;
                }

                if (IsVehicleOwner(riderId))
                {
                    return VehiclePolicy.OwnerGrant;
                }

                // Else look through the UserGrants
                return VehiclePolicy.OwnerGrant.UserGrants?
                    .FirstOrDefault(userGrant => userGrant.RiderId?.Equals(riderId, StringComparison.OrdinalIgnoreCase) == true);
            }
            /// <summary>
            /// When no name is passed, CallerMemberName fills in the calling property's name, so a
            /// bare call from a setter notifies that property.
            /// </summary>
            protected void RaisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
