/*
 * Turns one connected device's telemetry and model health set, plus its vehicle record, into an
 * ordered list of gauge values, and exposes that list as an IList by passing each list member
 * through to Gauges. ConfigureGauges is the one rebuild path. The constructor, the two serialized
 * connected-data setters and SetMaintenanceValues call it, and
 * ConnectedDataProperties_OnPropertyChanged calls it for two property names. Each rebuild clears
 * Gauges, adds one gauge per health value (with tire keys merged into one tire gauge) and adds a
 * diagnostic-code gauge. It then sorts the gauges, splits them into a latest and an other
 * timestamp group, and recomputes DefaultGauges and AdditionalGauges, all while holding safeMutex.
 * Most setters compare the new value with the current one and return early on a match before
 * raising PropertyChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Connected.Rider.Common.Contracts.Connected;
using Newtonsoft.Json;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models.ConnectedVehicle.Telemetry;
using Splat;
using Xamarin.Forms;

namespace DalleVik.Portable.Models.Gauge
{
    /// <summary>
    /// Gauge configuration.
    /// </summary>
    /// 
    public abstract partial class GaugeConfiguration :  IList, IEnableLogger, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing list for every IList member and for the Serialized*GaugeValues views.
        /// ConfigureGauges clears and refills it, so entries added through Add, Insert or
        /// SerializedGaugeValues last only until the next rebuild.
        /// </summary>
        public List<IGaugeValues> Gauges = new List<IGaugeValues>();

        #region Public Properties

        /// <summary>
        /// Gets the default gauges.
        /// 
        /// This is done because IConnectedData.ConnectedTelemetryProperties currently contains a default set of values
        /// The current solution may change.
        /// </summary>
        /// <value>The default gauges.</value>
        [JsonIgnore]
        public List<IGaugeValues> DefaultGauges
        {
            get { return  defaultGauges; }
            protected set
            {
                // List<T> does not override Equals, so this matches only the same list instance.
                // ConfigureGauges passes a fresh ToList result on every rebuild, so this event
                // fires each time.
                if (object.Equals(this.DefaultGauges, value))
                    return;

                this.defaultGauges = value;

                this.OnPropertyChanged(nameof(this.DefaultGauges));
            }
        }

        /// <summary>
        /// Gets the diagnostic codes.
        /// </summary>
        /// <value>The diagnostic codes.</value>
        public List<VehicleDiagnosticTroubleCodes> DiagnosticCodes
        {
            get { return  diagnosticCodes; }
            protected set
            {
                // The constructor fills this from vehicle?.DiagnosticCodes, so it can be null.
                // ConfigureDtcGauge treats null the same as having no active codes.
                if (object.Equals(this.DiagnosticCodes, value))
                    return;

                this.diagnosticCodes = value;

                this.OnPropertyChanged(nameof(this.DiagnosticCodes));
            }
        }


        /// <summary>
        /// Gets the additional gauges.
        /// </summary>
        /// <value>The additional gauges.</value>
        public int AdditionalGauges
        {
            get { return  additionalGauges; }
            protected set
            { 
                // Holds the count of non-default gauges, set at the end of each rebuild as
                // Gauges.Count minus DefaultGauges.Count; for example, 7 gauges of which 4 are
                // default gives 3.
                if (this.AdditionalGauges == value)
                    return;
                
                this.additionalGauges = value;

                this.OnPropertyChanged(nameof(this.AdditionalGauges));
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="T:DalleVik.Portable.Models.Gauge.GaugeConfiguration"/> has not connected.
        /// </summary>
        /// <value><c>true</c> if has not connected; otherwise, <c>false</c>.</value>
        public bool HasNotConnected
        {
            get { return  hasNotConnected; }
            protected set
            {
                // Set at the start of every rebuild: true whenever the telemetry dictionary could
                // not be obtained.
                if (this.HasNotConnected == value)
                    return;

                this.hasNotConnected = value;

                this.OnPropertyChanged(nameof(this.HasNotConnected));
            }
        }

        /// <summary>
        /// Gets the connected data properties.
        /// </summary>
        /// <value>The connected data properties.</value>
        public IConnectedData ConnectedDataProperties
        {
            get { return  connectedDataProperties; }
            protected set
            {
                if (object.Equals(this.ConnectedDataProperties, value))
                    return;
                
                // The serialized views and ConnectedTelemetry are read from this field, so their
                // change events are raised along with this property's own event. This setter does
                // not rebuild the gauges itself.
                this.connectedDataProperties = value;

                this.OnPropertyChanged(nameof(SerializedConnectedVehicleData));
                this.OnPropertyChanged(nameof(SerializedConnectedGeneratorData));
                this.OnPropertyChanged(nameof(ConnectedTelemetry));
                this.OnPropertyChanged(nameof(this.ConnectedDataProperties));
            }
        }

        /// <summary>
        /// Gets the permissions.
        /// </summary>
        /// <value>The permissions.</value>
        public List<string> Permissions
        {
            get { return  permissions; }
            protected set
            {
                if (object.Equals(this.Permissions, value))
                    return;

                this.permissions = value;

                this.OnPropertyChanged(nameof(this.Permissions));
            }
        }

        /// <summary>
        /// Gets the last updated timestamp group
        /// </summary>
        /// <value>The group by timestamp.</value>
        public GaugeValuesGrouping GroupByTimestampLatest
        {
            get { return  groupByTimestampLatest; }
            protected set
            {
                // The constructor creates both group instances. OrderAndGroupGauges then clears
                // and refills the same instances, so this setter does not fire during a rebuild,
                // and binders see only the group contents change.
                if (object.Equals(this.GroupByTimestampLatest, value))
                    return;
                
                this.groupByTimestampLatest = value;

                this.OnPropertyChanged(nameof(this.GroupByTimestampLatest));
            }
        }
        
        /// <summary>
        /// Gets the other timestamp groups
        /// </summary>
        /// <value>The group by timestamp.</value>
        public GaugeValuesGrouping GroupByTimestampOther
        {
            get { return  groupByTimestampOther; }
            protected set
            {
                if (object.Equals(this.GroupByTimestampOther, value))
                    return;
                
                this.groupByTimestampOther = value;

                this.OnPropertyChanged(nameof(this.GroupByTimestampOther));
            }
        }

        /// <summary>
        /// Gets the vehicle.
        /// </summary>
        /// <value>The vehicle.</value>
        public Vehicle Vehicle
        {
            get { return  vehicle; }
            protected set
            {
                if (object.Equals(this.Vehicle, value))
                    return;
                this.vehicle = value;

                this.OnPropertyChanged(nameof(this.Vehicle));
            }
        }

        /// <summary>
        /// Displays the DTC gauge
        /// </summary>
        /// <value><c>true</c> if display DTC; otherwise, <c>false</c>.</value>
        public bool DisplayDTC
        {
            get { return  displayDTC; }
            // This setter does not rebuild the gauges. A new value takes effect on the next
            // ConfigureGauges call, where false removes DTC gauges and suppresses the no-codes
            // gauge.
            set
            {
                if (this.displayDTC == value)
                    return;

                this.displayDTC = value;

                this.OnPropertyChanged(nameof(this.DisplayDTC));
            }
        }

        /// <summary>
        /// Displays the MR Gauge
        /// </summary>
        /// <value><c>true</c> if display MR; otherwise, <c>false</c>.</value>
        public bool DisplayMR
        {
            get { return  displayMR; }
            // Read in the constructor only, to decide whether to pick the current service interval
            // out of the vehicle's maintenance schedule.
            set
            {
                if (this.displayMR == value)
                    return;
                this.displayMR = value;

                this.OnPropertyChanged(nameof(this.DisplayMR));
            }
        }

        /// <summary>
        /// Serialized Propert, do not use directly
        /// </summary>
        /// <value>The serialized connected vehicle data.</value>
        public ConnectedVehicleData SerializedConnectedVehicleData
        {
            // The as cast yields null when the connected data is of another type, such as
            // generator data, so at most one of the two serialized views is non-null.
            get => this.ConnectedDataProperties as ConnectedVehicleData;
            set
            {
                if (object.Equals(this.SerializedConnectedVehicleData, value))
                    return;

                // A null value changes nothing but still raises the event. A non-null value
                // replaces the connected data and rebuilds every gauge from it.
                if (value != null)
                {
                    this.ConnectedDataProperties = value;
                    ConfigureGauges();
                }

                this.OnPropertyChanged(nameof(this.SerializedConnectedVehicleData));
            }
        }

        /// <summary>
        /// Serialized Propert, do not use directly
        /// </summary> /// <value>The serialized connected generator data.</value>
        public ConnectedGeneratorData SerializedConnectedGeneratorData
        {
            // The generator counterpart of SerializedConnectedVehicleData: it returns null unless
            // the connected data is ConnectedGeneratorData, and on a non-null value it replaces
            // the data and rebuilds.
            get => this.ConnectedDataProperties as ConnectedGeneratorData;
            set
            {
                if (object.Equals(this.SerializedConnectedGeneratorData, value))
                    return;
                
                if (value != null)
                {
                    this.ConnectedDataProperties = value;
                    ConfigureGauges();
                }

                this.OnPropertyChanged(nameof(this.SerializedConnectedGeneratorData));
            }
        }

        /// <summary>
        /// Gets or sets the serialized gauge values.
        /// </summary>
        /// <value>The serialized gauge values.</value>
        public List<GaugeValues> SerializedGaugeValues
        {
            get
            {
                // Builds a new filtered list on each call, so changing the returned list does not
                // change Gauges.
                return this.Gauges.OfType<GaugeValues>().ToList();
            }
            set
            {
                if (object.Equals(this.SerializedGaugeValues, value))
                    return;

                if (value != null && value.Any())
                {
                    // Appends without clearing. Any later ConfigureGauges call, including one
                    // triggered by a serialized connected-data setter, discards these entries.
                    this.Gauges.AddRange(value);
                }

                this.OnPropertyChanged(nameof(this.SerializedGaugeValues));
            }
        }

        /// <summary>
        /// Gets or sets the serialized tire pressure gauge values.
        /// </summary>
        /// <value>The serialized tire pressure gauge values.</value>
        public List<TirePressureGaugeValues> SerializedTirePressureGaugeValues
        {
            get
            {
                // Filters Gauges to the tire gauges only. ConfigureGauges produces at most one of
                // these, since all tire keys share one TirePressureGaugeValues.
                return this.Gauges.OfType<TirePressureGaugeValues>().ToList();
            }
            set
            {
                if (object.Equals(this.SerializedTirePressureGaugeValues, value))
                    return;

                if (value != null && value.Any())
                {
                    // Appends restored tire gauges in the same way as SerializedGaugeValues, and
                    // with the same loss on the next rebuild.
                    this.Gauges.AddRange(value);
                }

                this.OnPropertyChanged(nameof(this.SerializedTirePressureGaugeValues));
            }
        }

        /// <summary>
        /// Gets the connected telemetry.
        /// </summary>
        /// <value>The connected telemetry.</value>
        protected IConnectedTelemetry ConnectedTelemetry => this.ConnectedDataProperties.ConnectedTelemetryProperties;
        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
        
        #region Constructors 

        /// <summary>
        /// Order matters here. The mutex, vehicle, diagnostic codes and both display flags are all
        /// set before the closing ConfigureGauges call, which reads every one of them. Because this
        /// is the base constructor of an abstract class, that first rebuild runs before any derived
        /// constructor body. The runtime type is already final, though, so the
        /// GeneratorGaugeConfiguration check still works.
        /// </summary>
        public GaugeConfiguration(IConnectedData connectedDataProperties, Vehicle vehicle)
        {
            // Created first because ConfigureGauges waits on it.
            this.safeMutex = new SafeMutex();
            this.Permissions = new List<string>();
            this.GroupByTimestampLatest = new GaugeValuesGrouping();
            this.GroupByTimestampOther = new GaugeValuesGrouping();
            this.ConnectedDataProperties = connectedDataProperties;
            this.Vehicle = vehicle;
            this.DiagnosticCodes = vehicle?.DiagnosticCodes;
            // Replaces the empty list assigned just above, and becomes null when there is no
            // vehicle or the vehicle has no permissions.
            this.Permissions = vehicle?.GaugeConfigurationPermission;

            // Only the first platform item is consulted. If any link in the chain is null, DTC
            // display falls back to on, while the maintenance-reminder check below falls back to
            // off.
            this.DisplayDTC = vehicle?.FCSModelPlatform?.Items?.FirstOrDefault()?.IsFeatureAvailable("IssueDiagnosis")
                ?? true;

            this.DisplayMR = vehicle?.FCSModelPlatform?.Items?.FirstOrDefault()?.IsFeatureAvailable("MaintenanceReminders")
                ?? false;

            // currentServiceInterval stays null unless the maintenance-reminder feature is
            // available and a schedule exists.
            if (vehicle?.MaintenanceSchedule != null && DisplayMR)
                ExtractAndSetCurrentServiceInterval(vehicle?.MaintenanceSchedule);

            ConfigureGauges();
        }
        #endregion

        #region Contants

        /// <summary>
        /// BATTERY, CHARGE and RANGE are compared against upper-cased gauge display names in the
        /// ordering comparer.
        /// </summary>
        public const string BATTERY = "BATTERY";
        public const string CHARGE = "CHARGE";
        public const string RANGE = "RANGE";
        public const string TIREUTCDATETIME = "TIREPRESSURESTIMESTAMPUTCDATETIME";
        public const string TIRETIMESTAMPSECONDS = "TIREPRESSURESTIMESTAMPSECONDS";
        #endregion

        #region Protected Variables

        protected bool showDisplayLabels;
        /// <summary>
        /// When set, ConfigureDtcGauge writes the built DTC gauge's colour, icon and text to the
        /// console.
        /// </summary>
        protected bool showDebugInfo;
        private string convertedValuesToDisplay;
        /// <summary>
        /// Written by ExtractAndSetCurrentServiceInterval during construction and by
        /// SetMaintenanceValues afterwards.
        /// </summary>
        private ServiceInterval currentServiceInterval;

        #endregion

        #region Private Variables

        /// <summary>
        /// Makes sure two ConfigureGauges runs never interleave their clearing and refilling of
        /// Gauges and the two groups.
        /// </summary>
        SafeMutex safeMutex;
        /// <summary>
        /// Passes a result within one rebuild: ConfigureDtcGauge sets it when there are no active
        /// codes, and OrderAndGroupGauges reads it and resets it after adding the no-codes gauge.
        /// </summary>
        bool noDTCodesFound;
        private List<IGaugeValues> defaultGauges;
        private List<VehicleDiagnosticTroubleCodes> diagnosticCodes;
        private int additionalGauges;
        private bool hasNotConnected;
        private IConnectedData connectedDataProperties;
        private List<string> permissions;
        private GaugeValuesGrouping groupByTimestampLatest;
        private GaugeValuesGrouping groupByTimestampOther;
        private Vehicle vehicle;
        private bool displayDTC;
        private bool displayMR;

        #endregion

        #region Public Methods

        /// <summary>
        /// Whether any gauge exists.
        /// </summary>
        /// <returns><c>true</c> if there is any gauge; otherwise, <c>false</c>.</returns>
        public bool Any() => this.Gauges.Any();

        /// <summary>
        /// Any the specified predicate.
        /// </summary>
        /// <returns>The specified predicate.</returns>
        /// <param name="predicate">Predicate.</param>
        public bool Any(Func<IGaugeValues, bool> predicate) => this.Gauges.Any(predicate);

        /// <summary>
        /// Gets the enumerator.
        /// </summary>
        /// <returns>The enumerator.</returns>
        public IEnumerator GetEnumerator()
        {
            // Enumerates the live Gauges list rather than a copy, so Gauges must not change while
            // this enumerator is in use.
            return this.Gauges.GetEnumerator();
        }


        /// <summary>
        /// Copies to.
        /// </summary>
        /// <param name="array">Array.</param>
        /// <param name="index">Index.</param>
        public void CopyTo(Array array, int index)
        {
            throw new NotImplementedException("This method is not implemented.");
        }

        /// <summary>
        /// Gets the count.
        /// </summary>
        /// <value>The count.</value>
        public int Count => this.Gauges.Count;

        /// <summary>
        /// Gets a value indicating whether this instance is synchronized.
        /// </summary>
        /// <value><c>true</c> if this instance is synchronized; otherwise, <c>false</c>.</value>
        public bool IsSynchronized => true;

        /// <summary>
        /// Gets the sync root.
        /// </summary>
        /// <value>The sync root.</value>
        public object SyncRoot => null;

        /// <summary>
        /// Add the specified value.
        /// </summary>
        /// <returns>The add.</returns>
        /// <param name="value">Value.</param>
        public int Add(object value)
        {
            // A value that is not an IGaugeValues becomes null and is stored as null. The returned
            // index is that of the first equal entry, so adding the same gauge to an empty list
            // twice returns 0 both times.
            var gaugeValue = value as IGaugeValues;

            this.Gauges.Add(gaugeValue);
            return this.Gauges.IndexOf(gaugeValue);
        }

        /// <summary>
        /// Clear this instance.
        /// </summary>
        public void Clear()
        {
            this.Gauges.Clear();
        }

        /// <summary>
        /// Contains the specified value.
        /// </summary>
        /// <returns>The contains.</returns>
        /// <param name="value">Value.</param>
        public bool Contains(object value)
        {
            return this.Gauges.Contains(value);
        }

        /// <summary>
        /// Indexes the of the specified value.
        /// </summary>
        /// <returns>The of.</returns>
        /// <param name="value">Value.</param>
        public int IndexOf(object value) => IEnumerableExtensions.IndexOf(this.Gauges, value);

        /// <summary>
        /// Insert the specified index and value.
        /// </summary>
        /// <param name="index">Index.</param>
        /// <param name="value">Value.</param>
        public void Insert(int index, object value)
        {
            // Same as-cast rule as Add: a non-gauge value is inserted as null.
            this.Gauges.Insert(index, value as IGaugeValues);
        }

        /// <summary>
        /// Remove the specified value.
        /// </summary>
        /// <param name="value">Value.</param>
        public void Remove(object value)
        {
            // A non-gauge value becomes null, so this removes the first null entry, if there is
            // one.
            this.Gauges.Remove(value as IGaugeValues);
        }

        /// <summary>
        /// Removes at.
        /// </summary>
        /// <param name="index">Index.</param>
        public void RemoveAt(int index)
        {
            this.Gauges.RemoveAt(index);
        }

        /// <summary>
        /// Gets a value indicating whether this instance is fixed size.
        /// </summary>
        /// <value><c>true</c> if this instance is fixed size; otherwise, <c>false</c>.</value>
        public bool IsFixedSize => false;

        /// <summary>
        /// Gets a value indicating whether this instance is read only.
        /// </summary>
        /// <value><c>true</c> if this instance is read only; otherwise, <c>false</c>.</value>
        public bool IsReadOnly => false;

        /// <summary>
        /// Gets or sets the <see cref="T:DalleVik.Portable.Models.Gauge.GaugeConfiguration"/> at the specified index.
        /// </summary>
        /// <param name="index">Index.</param>
        public object this[int index]
        {
            get { return this.Gauges[index]; }
            // Assigning a non-gauge object stores null at that index.
            set { this.Gauges[index] = value as IGaugeValues; }
        }

        /// <summary>
        /// Firsts the or default.
        /// </summary>
        /// <returns>The or default.</returns>
        public IGaugeValues FirstOrDefault()
        {
            // Returns null when Gauges is empty.
            return this.Gauges.FirstOrDefault();
        }

        /// <summary>
        /// Firsts the or default.
        /// </summary>
        /// <returns>The or default.</returns>
        /// <param name="predicate">Predicate.</param>
        public IGaugeValues FirstOrDefault(Func<IGaugeValues, bool> predicate)
        {
            return this.Gauges.FirstOrDefault(predicate);
        }

        /// <summary>
        /// Sets the maintenance values.
        /// </summary>
        /// <param name="serviceInterval">Service interval.</param>
        public void SetMaintenanceValues(
            ServiceInterval serviceInterval)
        {
            // Stores the interval and then rebuilds the whole gauge list under the mutex. This is
            // not a partial update.
            this.currentServiceInterval = serviceInterval;

            this.ConfigureGauges();
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Bike_s the on property changed.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        protected virtual void ConnectedDataProperties_OnPropertyChanged(object sender,
                                                                           PropertyChangedEventArgs e)
        {
            // Only these two literal property names trigger a rebuild; every other change on the
            // connected data is ignored.
            if (e.PropertyName == "ConnectedTelemetryProperties" || e.PropertyName == "ModelHealthSet")

                this.ConfigureGauges();
        }

        /// <summary>
        /// Raises the property changed event.
        /// </summary>
        /// <param name="propertyName">Property name.</param>
        protected void OnPropertyChanged(string propertyName)
        {
            // The null-conditional call lets the event be raised with no subscribers. Handlers run
            // synchronously on the caller's thread, which inside ConfigureGauges means while
            // safeMutex is held.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Rebuilds Gauges: one gauge per health value of the model health set, filled from the telemetry reading
        /// that its threshold key names (the tire keys share one tire gauge), then the DTC gauge, ordering and grouping.
        /// </summary>
        private void ConfigureGauges()
        {
            // Waiting happens before the try block, so the finally block releases only a mutex
            // that was actually acquired.
            safeMutex.Wait();
            try
            {
                // Dropping every earlier gauge first means a rebuild always starts from an empty
                // list.
                Gauges.Clear();
                // Null connected data or a null telemetry object leaves telemetry null. Health
                // values then still produce gauges, but with no readings.
                var telemetry = ConnectedDataProperties?.ConnectedTelemetryProperties?.TelemetryDictionary();
                HasNotConnected = telemetry == null;
                // The one shared tire gauge takes the display name of the first tire health value
                // met. Each later tire key adds its own side to it: for example, front-left and
                // rear-right keys produce one gauge with two ApplyTelemetryValue calls. All sides
                // come from the same tire reading, so overwriting Timestamp each time leaves the
                // same value.
                TirePressureGaugeValues tireGauge = null;
                // A missing health set yields an empty loop, leaving only the DTC or no-codes
                // gauge.
                foreach (var healthValue in ConnectedDataProperties?.ModelHealthSet?.EquipmentHealthValues ?? new List<VehicleHealthValue>())
                {
                    var key = healthValue.Thresholds?.HealthValueKey;
                    // TireReading returns null for non-tire keys and for a tire side with no
                    // value. Such a key falls through and gets an ordinary GaugeValues.
                    if (TireReading(telemetry, key) is ValueTelemetry<double> tire)
                    {
                        if (tireGauge == null)
                            Gauges.Add(tireGauge = new TirePressureGaugeValues { DisplayName = healthValue.DisplayName });
                        tireGauge.ApplyTelemetryValue(tire, healthValue);
                        tireGauge.Timestamp = tire.TimestampUTCDateTime;
                        continue;
                    }

                    var gauge = new GaugeValues(healthValue) { ConnectedDataProperties = ConnectedDataProperties };
                    // TireReading received the key before this upper-casing, so tire keys must
                    // match its constants exactly. Other keys are matched against the upper-case
                    // telemetry names regardless of their original case.
                    key = key?.ToUpper();
                    // A missing key or null reading still adds the gauge, just without a value or
                    // timestamp from telemetry.
                    if (key != null && telemetry != null && telemetry.TryGetValue(key, out var reading) && reading != null)
                    {
                        if (reading is ValueTelemetry<double> number)
                        {
                            // The double reading is narrowed to float for the gauge.
                            gauge.Value = (float)number.Value;
                            gauge.Timestamp = number.TimestampUTCDateTime;
                            // The charge-status code is shown as text instead of a number; for
                            // example, a reading of 1.0 becomes the charging text.
                            if (key == nameof(VehicleTelemetry.EvChargeStatus).ToUpper())
                                gauge.DisplayValue = ConvertChargeStatus(number.Value);
                        }
                        else if (reading is TelemetryBase other)
                            gauge.Timestamp = other.TimestampUTCDateTime;

                        // Runs only when a reading exists for the key, so SetGeneratorGaugeValues
                        // can index the dictionary directly.
                        if (this is GeneratorGaugeConfiguration)
                            SetGeneratorGaugeValues(telemetry, key, gauge);
                    }
                    Gauges.Add(gauge);
                }

                // The DTC gauge is appended after every health gauge; the sort then moves it to
                // the front.
                ConfigureDtcGauge();
                OrderAndGroupGauges();
                DefaultGauges = Gauges.Where(g => g.IsDefault).ToList();
                // DefaultGauges is assigned first because this subtraction reads it.
                AdditionalGauges = Gauges.Count - DefaultGauges.Count;
            }
            finally
            {
                safeMutex.Release();
            }
        }

        /// <summary>
        /// The tire threshold keys (AdditionalTelemetryConsts.TirePressureTelemetryConsts) name one side of the tire
        /// pressure reading, as TirePressureGaugeValues reads them.
        /// </summary>
        private static ValueTelemetry<double> TireReading(IDictionary<string, object> telemetry, string key)
        {
            // Every side is read from the single tire-pressure entry, which must be a
            // TirePressureValueTelemetry; any other shape returns null for every key.
            if (telemetry == null || !telemetry.TryGetValue(nameof(VehicleTelemetry.TirePressure).ToUpper(), out var reading)
                || !(reading is TirePressureValueTelemetry tires))
                return null;
            double? value;
            switch (key)
            {
                // Each plain key and its Mult variant map to the same side value.
                case AdditionalTelemetryConsts.TirePressureTelemetryConsts.Front:
                case AdditionalTelemetryConsts.TirePressureTelemetryConsts.FrontMult: value = tires.Front; break;
                case AdditionalTelemetryConsts.TirePressureTelemetryConsts.FrontLeft: value = tires.FrontLeft; break;
                case AdditionalTelemetryConsts.TirePressureTelemetryConsts.FrontRight: value = tires.FrontRight; break;
                case AdditionalTelemetryConsts.TirePressureTelemetryConsts.Rear:
                case AdditionalTelemetryConsts.TirePressureTelemetryConsts.RearMult: value = tires.Rear; break;
                case AdditionalTelemetryConsts.TirePressureTelemetryConsts.RearLeft: value = tires.RearLeft; break;
                case AdditionalTelemetryConsts.TirePressureTelemetryConsts.RearRight: value = tires.RearRight; break;
                default: return null;
            }
            // Wraps one side value in a ValueTelemetry carrying the tire reading's timestamps, so
            // callers can treat it like any numeric reading. A side with no value returns null.
            return value.HasValue ? new ValueTelemetry<double> { Value = value.Value, TimestampSeconds = tires.TimestampSeconds, TimestampUTCDateTime = tires.TimestampUTCDateTime } : null;
        }

        private void SetGeneratorGaugeValues(IDictionary<string, object> telemetryDictionary,
                                              string healthValueKey,
                                              IGaugeValues gaugeValue)
        {
            // The indexer needs the key to be present; ConfigureGauges calls this only after
            // TryGetValue has found it.
            if (telemetryDictionary[healthValueKey] is ValueTelemetry<bool> telemetryBool)
            {
                gaugeValue.Timestamp = telemetryBool.TimestampUTCDateTime;
                // Engine temperature arrives as a flag: true sets Value 2 with the overheat text
                // in the fault colour at size 22, and false sets Value 1 with the OK text.
                if (healthValueKey == nameof(ConnectedGeneratorTelemetryData.EngineTemperature).ToUpper())
                {
                    if (telemetryBool.Value)
                    {
                        gaugeValue.Value = 2;
                        gaugeValue.DisplayValue = StringResources.TelemetryOverheatText;
                        gaugeValue.DisplayValueColor = ColorPalette.TelemetryGaugeFaultColor;
                        gaugeValue.DisplayValueFontSize = 22;
                    }
                    else
                    {
                        gaugeValue.Value = 1;
                        gaugeValue.DisplayValue = StringResources.OkButtonText;
                    }
                }
            }
            else if (telemetryDictionary[healthValueKey] is ValueTelemetry<double> telemetryDouble)
            {
                gaugeValue.Timestamp = telemetryDouble.TimestampUTCDateTime;
                // Power output above 110 is treated as overload; exactly 110 still takes the
                // normal branch.
                if (healthValueKey == nameof(ConnectedGeneratorTelemetryData.PowerOutput).ToUpper())
                {
                    if (telemetryDouble.Value > 110)
                    {
                        gaugeValue.DisplayValue = StringResources.TelemetryOverloadText;
                        gaugeValue.Text = $"{StringResources.TelemetryOverloadText.ToTitleCase()}{Environment.NewLine}{StringResources.TelemetryOutputText}";
                        ((GaugeValues)gaugeValue).VehicleHealthValue.Units = null;
                        gaugeValue.DisplayValueColor = ColorPalette.TelemetryGaugeFaultColor;
                        gaugeValue.DisplayValueFontSize = 22;
                    }
                    else
                    {
                        if (((GaugeValues)gaugeValue).VehicleHealthValue.Units == null)
                            ((GaugeValues)gaugeValue).VehicleHealthValue.Units = "%";

                        // Removes the first word of the display name and its following space from
                        // Text, then removes all remaining spaces. For example, a display name of
                        // "Rated Output" turns a Text of "Rated Output" into "Output".
                        var split = ((GaugeValues)gaugeValue).VehicleHealthValue.DisplayName?.Split(" ",
                            StringSplitOptions.RemoveEmptyEntries);
                        if (split != null)
                        {
                            gaugeValue.Text = gaugeValue.Text.Replace(
                                $"{split.First()} ",
                                string.Empty);
                            gaugeValue.Text = gaugeValue.Text.Replace(" ",
                                                                        string.Empty);
                        }
                    }
                }
            }
        }

        private void OrderAndGroupGauges()
        {
            #region Ordering

            // DTC gauges sort ahead of all others. Among default gauges, CHARGE and RANGE come
            // before BATTERY, and defaults come before non-defaults; every other pair compares
            // equal. For example, Battery, Range, a non-default gauge and a DTC gauge sort to DTC,
            // Range, Battery, then the non-default gauge.
            var comparer = Comparer<IGaugeValues>.Create(
                delegate(IGaugeValues g1, IGaugeValues g2)
                {
                    if (g1.GaugeType == GaugeType.DtcCode)
                        return g2.GaugeType == GaugeType.DtcCode ? 0 : -1;

                    if (g2.GaugeType == GaugeType.DtcCode)
                        return 1;

                    var g1DisplayName = g1.DisplayName?.ToUpper();
                    if (g1.IsDefault)
                    {
                        if (g1DisplayName == GaugeConfiguration.CHARGE ||
                            g1DisplayName == GaugeConfiguration.RANGE)
                        {
                            if (g2.IsDefault)
                            {
                                var g2DisplayName = g2.DisplayName?.ToUpper();
                                if (g2DisplayName == GaugeConfiguration.BATTERY)
                                    return -1;
                            }
                        }
                        else if (g1DisplayName == GaugeConfiguration.BATTERY && g2.IsDefault)
                        {
                            var g2DisplayName = g2.DisplayName?.ToUpper();
                            if (g2DisplayName == GaugeConfiguration.CHARGE ||
                                g2DisplayName == GaugeConfiguration.RANGE)
                                return 1;
                        }
                    }

                    if (g1.IsDefault && g2.IsDefault)
                    {
                        return 0;
                    }

                    if (g1.IsDefault)
                        return -1;

                    if (g2.IsDefault)
                        return 1;

                    return 0;
                });

            // DTC gauges are removed before sorting whenever the DTC display is off.
            if (!this.DisplayDTC)
                this.Gauges.RemoveAll(g => g.GaugeType == GaugeType.DtcCode);

            // List.Sort is not stable, so gauges the comparer calls equal may not keep their
            // health-set order.
            this.Gauges.Sort(comparer);

            // The no-codes gauge is added after sorting, so it sits at the end of Gauges rather
            // than at the front.
            if (this.noDTCodesFound && this.DisplayDTC)
            {
                this.ConfigureNoDtcGauge();

                this.noDTCodesFound = false;
            }

            this.GroupByTimestampLatest.Clear();
            this.GroupByTimestampOther.Clear();
            // Picks the display text of the gauge with the newest Timestamp. Null timestamps,
            // which DTC gauges carry, compare lowest and so sort last. An empty Gauges list leaves
            // this value null.
            var lastUpdated =
                this.Gauges.OrderByDescending(x => x.Timestamp).FirstOrDefault()?.TimestampDisplayValue;
            // This is a deferred query, so each Count() call and the loop below evaluate it again
            // over Gauges.
            var timestampGroupings = this.Gauges.Select(a => a.TimestampDisplayValue).Distinct();

            // More than three distinct texts is only logged. Grouping still proceeds, putting
            // everything except the latest text into the other group.
            if (timestampGroupings.Count() > 3)
            {
                this.Log().
                     Warn(
                         $"WARNING - Gauge Configuration found {timestampGroupings.Count()} Timestamp Groupings when max of 3 was expected.  All unsupported gauges will be grouped as 'other'."
                     );
            }

            // Gauges whose text matches the latest text go to GroupByTimestampLatest; gauges of
            // every other text go to GroupByTimestampOther.
            foreach (var timestampDisplay in timestampGroupings)
            {
                var gaugeValues = this.Gauges.Where(
                    a => a.TimestampDisplayValue == timestampDisplay);
                if (timestampDisplay == lastUpdated)
                    this.GroupByTimestampLatest.AddRange(gaugeValues);
                else
                    this.GroupByTimestampOther.AddRange(gaugeValues);
            }

            // Null when Gauges is empty, because lastUpdated is then null.
            this.GroupByTimestampLatest.Name = lastUpdated;

            if (this.GroupByTimestampOther.GaugeValues.Any())
            {
                // Names the other group after its first gauge whose text is not the unknown-time
                // text: if the first gauge shows the unknown text and the second does not, the
                // second's text is used. If all show the unknown text, the name becomes null.
                this.GroupByTimestampOther.Name =
                    this.GroupByTimestampOther.GaugeValues.FirstOrDefault(
                            x => x.TimestampDisplayValue
                                  != StringResources.TimeElapsedConverterLastUpdateUnknown)
                        ?.TimestampDisplayValue;
            }
            #endregion
        }

        private void ConfigureDtcGauge()
        {
            // Only codes with no DismissedDate count. A vehicle whose codes are all dismissed
            // takes the no-codes path.
            if (this.Vehicle != null && this.DiagnosticCodes != null &&
                this.DiagnosticCodes.Any(code => code.DismissedDate is null))
            {
                // The icon comes from the class code, then the brand, then the app SKU, whichever
                // resolves first.
                var vehicleImageResource =
                    this.Vehicle.ClassCode?.GetDeviceProfileIcon()
                    ?? this.Vehicle.Brand?.GetDeviceProfileIcon()
                    ?? this.Vehicle.AppSku.GetDeviceProfileIcon();

                // For example, three codes with one dismissed gives 2, which takes the plural
                // label below.
                var numberOfDTCCodes = this.DiagnosticCodes.Count(code => code.DismissedDate is null);

                var gaugeValue = new FormattedString();
                var gaugeColor = ColorPalette.StopRideTrackingRed;

                if (numberOfDTCCodes == 1)
                    gaugeValue.Spans.Add(new Span() { Text = $"1 {StringResources.GaugeCode}", FontSize = 28 });
                else
                    gaugeValue.Spans.Add(new Span()
                    { Text = $"{numberOfDTCCodes} {StringResources.GaugeCodes}", FontSize = 28 });

                // Only a single active code on a vehicle whose icon resource contains this marker
                // text switches from red to yellow.
                if (numberOfDTCCodes == 1 && vehicleImageResource.Contains("RZR"))
                    gaugeColor = ColorPalette.VehicleNotificationYellow;

                var formattedString = gaugeValue;
                // The explicit FormattedString-to-string conversion concatenates the span texts,
                // giving plain text for DisplayValue and Text.
                var stringGuageValue = (string)gaugeValue;
                var gaugeValues = new GaugeValues()
                {
                    DiagnosticCodes = this.DiagnosticCodes,
                    VehicleHealthValue = new VehicleHealthValue()
                    {
                        IsDefault = true,
                        DisplayName = StringResources.DiagnosticCodes,
                        DisplaySolidCircle = true,
                        IconUrl = vehicleImageResource,
                        DisplayFormattedText = formattedString
                    },
                    Value = 2,
                    Image = vehicleImageResource,
                    DisplayValue = stringGuageValue,
                    Text = stringGuageValue,
                    GaugeType = GaugeType.DtcCode,
                    SpecificGaugeColor = gaugeColor
                };

                if (this.showDebugInfo)
                {
                    System.Console.WriteLine( $"{this}.ConfigureDTCGauge(): " +
                                              $"Color={gaugeValues.SpecificGaugeColor}, " +
                                              $"icon={gaugeValues.Image}, " +
                                              $"textGauge={gaugeValues.Text}, " +
                                              $"telemetryValue={gaugeValues.VehicleHealthValue.DisplayFormattedText}");
                }
                // A null timestamp keeps this gauge from being chosen as the latest one when the
                // timestamp groups are formed.
                gaugeValues.Timestamp = null;
                this.Add(gaugeValues);
            }
            else
                this.noDTCodesFound = true;
        }

        /// <summary>
        /// Builds a placeholder DTC-type gauge with the none text, falling back to an empty string,
        /// in a transparent colour. It is built only when a vehicle is present, so it has an icon.
        /// </summary>
        private void ConfigureNoDtcGauge()
        {
            if (this.Vehicle != null)
            {
                var vehicleImageResource =
                    this.Vehicle.ClassCode?.GetDeviceProfileIcon()
                    ?? this.Vehicle.Brand?.GetDeviceProfileIcon()
                    ?? this.Vehicle.AppSku.GetDeviceProfileIcon();

                var gaugeColor = ColorPalette.Transparent;
                var formattedString = new FormattedString();
                formattedString.Spans.Add(new Span()
                {
                    Text = StringResources.HealthGaugeNoneValueText ?? "",
                    FontSize = 28
                });

                var gaugeValue = new GaugeValues()
                {
                    VehicleHealthValue = new VehicleHealthValue()
                    {
                        IsDefault = true,
                        DisplayName = StringResources.DiagnosticCodes,
                        DisplaySolidCircle = true,
                        IconUrl = vehicleImageResource,
                        DisplayFormattedText = formattedString
                    },
                    Value = 2,
                    Image = vehicleImageResource,
                    DisplayValue = (string)formattedString,
                    Text = (string)formattedString,
                    GaugeType = GaugeType.DtcCode,
                    SpecificGaugeColor = gaugeColor
                };
                gaugeValue.Timestamp = null;
                this.Add(gaugeValue);
            }

        }

        private string ConvertChargeStatus(double value)
        {
            // Math.Round uses round-half-to-even by default, so 2.5 becomes 2 and 1.5 becomes 2.
            // Codes 3 to 12 map to the reserved text, and 15 or any value outside 0 to 15, such as
            // -1 or 20, maps to the not-available text.
            switch ((int)Math.Round(value))
            {
                case 0:
                    return StringResources.ChargeStatusIdle;
                case 1:
                    return StringResources.ChargeStatusCharging;
                case 2:
                    return StringResources.ChargeStatusMaintainingCharge;
                case 3:
                case 4:
                case 5:
                case 6:
                case 7:
                case 8:
                case 9:
                case 10:
                case 11:
                case 12:
                    return StringResources.ChargeStatusReserved;
                case 13:
                    return StringResources.ChargeStatusBatteryFailure;
                case 14:
                    return StringResources.ChargeStatusChargerFailure;
                case 15:
                    return StringResources.ChargeStatusNotAvailable;
                default:
                    return StringResources.ChargeStatusNotAvailable;
            }
        }

        private void ExtractAndSetCurrentServiceInterval(MaintenanceSchedule maintenanceSchedule)
        {

            // Picks the interval whose key equals the schedule's current key. If there is no
            // match, or the schedule or its intervals are null, the field is set to null.
            var currentServiceInterval =
                maintenanceSchedule?.Intervals?.FirstOrDefault(x =>
                    x.IntervalKey == maintenanceSchedule.CurrentIntervalKey);

            this.currentServiceInterval = currentServiceInterval;
        }
        #endregion
    }
}
