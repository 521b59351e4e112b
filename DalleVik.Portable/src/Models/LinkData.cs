/*
 * Holds one snapshot of vehicle readings as nullable properties that tell listeners when a value
 * changes. Each setter compares the incoming value with its backing field and returns early if
 * they match. Otherwise it stores the value, sets IsChanged to true and calls OnPropertyChanged
 * with the property's name, which raises PropertyChanged. Most reading properties carry a
 * ModelMetaData attribute holding a title and, for some, units, decimal precision and fake-data
 * bounds with a cycle length. A trouble-code list and an integer-keyed string map are created in
 * the constructor, and a nested EcuData class groups identification strings behind EcuInfo.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace DalleVik.Portable.Models
{
    /// <summary>
    /// IsChanged is inherited from ModelBase rather than declared here; every setter in this class
    /// only ever assigns it true, and nothing in this class sets it back to false.
    /// </summary>
    public class LinkData : ModelBase, INotifyPropertyChanged
    {
        #region Constructors

        /// <summary>
        /// Both collection assignments go through their private setters, and each new instance
        /// differs by reference from the null field. So IsChanged becomes true before construction
        /// ends, while PropertyChanged has no subscribers yet and no event is observed.
        /// </summary>
        public LinkData()
        {
            DataIdToMessageHexString = new Dictionary<int, string>();
            TroubleCodes = new List<LinkTroubleCode>();
            // The backing field already defaults to 0, so this call hits the setter's equality
            // check and returns without touching IsChanged or raising an event.
            TroubleCodeChanges = 0;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The fake-data arguments give a range of 0 to 4000 with a 16-second cycle; within this
        /// class they are only attached to the property and never read.
        /// </summary>
        [ModelMetaData("Rpm", Title = "RPM", FakeDataLowerBound = 0, FakeDataUpperBound = 4000, FakeDataSecondsPerCycle = 16)]
        public int? Rpm
        {
            get { return _rpm; }
            set
            {
                // Static object.Equals compares the boxed nullable values: null against null
                // counts as equal and returns early, but null against 0 does not. Example: setting
                // 1500, then 1500 again, then null raises two events, one for 1500 and one for
                // null.
                if (Equals(_rpm, value))
                    return;
                // The field is written before the event is raised, so a handler that reads Rpm
                // inside its callback already sees the new value.
                _rpm = value;
                IsChanged = true;
                OnPropertyChanged("Rpm");
            }
        }

        /// <summary>
        /// Same compare, store, flag and notify sequence as Rpm; only the fake-data upper bound
        /// differs, 500 instead of 4000.
        /// </summary>
        [ModelMetaData("EngineLoad", Title = "Engine Load", FakeDataLowerBound = 0, FakeDataUpperBound = 500, FakeDataSecondsPerCycle = 16)]
        public int? EngineLoad
        {
            get { return _engineLoad; }
            set
            {
                if (Equals(_engineLoad, value))
                    return;
                _engineLoad = value;
                IsChanged = true;
                OnPropertyChanged("EngineLoad");
            }
        }

        /// <summary>
        /// Gear holds a single character rather than a number, and its attribute supplies only a
        /// title, with no units, precision or fake-data range.
        /// </summary>
        [ModelMetaData("Gear", Title = "Gear")]
        public char? Gear
        {
            get { return _gear; }
            set
            {
                if (Equals(_gear, value))
                    return;
                _gear = value;
                IsChanged = true;
                OnPropertyChanged("Gear");
            }
        }

        /// <summary>
        /// Like Gear, a nullable char whose metadata is a title alone; a change between two
        /// different characters, or to or from null, raises EngineDirection.
        /// </summary>
        [ModelMetaData("EngineDirection", Title = "Direction")]
        public char? EngineDirection
        {
            get { return _engineDirection; }
            set
            {
                if (Equals(_engineDirection, value))
                    return;
                _engineDirection = value;
                IsChanged = true;
                OnPropertyChanged("EngineDirection");
            }
        }

        /// <summary>
        /// FakeDataSecondsPerCycle is 3600 here, far longer than the 8 to 64 seconds used by every
        /// other property that sets a cycle.
        /// </summary>
        [ModelMetaData("EngineHours", Title = "Hours", FakeDataLowerBound = 100, FakeDataUpperBound = 1000, FakeDataSecondsPerCycle = 3600)]
        public float? EngineHours
        {
            get { return _engineHours; }
            set
            {
                // For float? values Equals compares exactly. So 1.0f followed by 1.0000001f counts
                // as a change and raises an event, while two NaN values compare equal through
                // Single.Equals and raise nothing.
                if (Equals(_engineHours, value))
                    return;
                _engineHours = value;
                IsChanged = true;
                OnPropertyChanged("EngineHours");
            }
        }

        /// <summary>
        /// Units is given as kph, and the fake-data range runs from 10 to 60 over a 16-second
        /// cycle.
        /// </summary>
        [ModelMetaData("VehicleSpeed", Title = "Speed", Units = "kph", FakeDataLowerBound = 10, FakeDataUpperBound = 60, FakeDataSecondsPerCycle = 16)]
        public int? VehicleSpeed
        {
            get { return _vehicleSpeed; }
            set
            {
                if (Equals(_vehicleSpeed, value))
                    return;
                _vehicleSpeed = value;
                IsChanged = true;
                OnPropertyChanged("VehicleSpeed");
            }
        }

        /// <summary>
        /// A nullable bool has three states here: true, false and null. Moving between any two of
        /// them counts as a change.
        /// </summary>
        [ModelMetaData("BrakeSwitch", Title = "Brake Switch")]
        public bool? BrakeSwitch
        {
            get { return _brakeSwitch; }
            set
            {
                if (Equals(_brakeSwitch, value))
                    return;
                _brakeSwitch = value;
                IsChanged = true;
                OnPropertyChanged("BrakeSwitch");
            }
        }

        /// <summary>
        /// The metadata gives only a title and a percent unit, with no fake-data range, unlike
        /// FuelLevel further down.
        /// </summary>
        [ModelMetaData("ThrottlePosition", Title = "Throttle", Units = "%")]
        public int? ThrottlePosition
        {
            get { return _throttlePosition; }
            set
            {
                if (Equals(_throttlePosition, value))
                    return;
                _throttlePosition = value;
                IsChanged = true;
                OnPropertyChanged("ThrottlePosition");
            }
        }

        /// <summary>
        /// DigitsPrecision is set to 3 and travels with the attribute. The stored float itself is
        /// not rounded by the setter.
        /// </summary>
        [ModelMetaData("FuelRate", Title = "Fuel Rate", Units = "L/hr", DigitsPrecision = 3)]
        public float? FuelRate
        {
            get { return _fuelRate; }
            set
            {
                if (Equals(_fuelRate, value))
                    return;
                _fuelRate = value;
                IsChanged = true;
                OnPropertyChanged("FuelRate");
            }
        }

        [ModelMetaData("AverageEconomy", Title = "Average Economy", Units = "Km/L", DigitsPrecision = 3)]
        public int? AverageEconomy
        {
            get { return _averageEconomy; }
            set
            {
                if (Equals(_averageEconomy, value))
                    return;
                _averageEconomy = value;
                IsChanged = true;
                OnPropertyChanged("AverageEconomy");
            }
        }

        /// <summary>
        /// Fake-data range 0 to 100 with a 64-second cycle, the longest cycle apart from
        /// EngineHours.
        /// </summary>
        [ModelMetaData("FuelLevel", Title = "Fuel Level", Units = "%", FakeDataLowerBound = 0, FakeDataUpperBound = 100, FakeDataSecondsPerCycle = 64)]
        public int? FuelLevel
        {
            get { return _fuelLevel; }
            set
            {
                if (Equals(_fuelLevel, value))
                    return;
                _fuelLevel = value;
                IsChanged = true;
                OnPropertyChanged("FuelLevel");
            }
        }

        [ModelMetaData("RpmSnow", Title = "RPM (Snow)")]
        public int? RpmSnow
        {
            get { return _rpmSnow; }
            set
            {
                if (Equals(_rpmSnow, value))
                    return;
                _rpmSnow = value;
                IsChanged = true;
                OnPropertyChanged("RpmSnow");
            }
        }

        /// <summary>
        /// This property has no ModelMetaData attribute. Code that looks for that attribute on
        /// properties will find none here, though the setter still flags and notifies like the
        /// others.
        /// </summary>
        public bool? ThrottleRelease
        {
            get { return _throttleRelease; }
            set
            {
                if (Equals(_throttleRelease, value))
                    return;
                _throttleRelease = value;
                IsChanged = true;
                OnPropertyChanged("ThrottleRelease");
            }
        }

        /// <summary>
        /// Units is N-m with one digit of precision; the setter stores the float exactly as given.
        /// </summary>
        [ModelMetaData("EpsInputTorque", Title = "EPS-Torque", Units = "N-m", DigitsPrecision = 1)]
        public float? EpsInputTorque
        {
            get { return _epsInputTorque; }
            set
            {
                if (Equals(_epsInputTorque, value))
                    return;
                _epsInputTorque = value;
                IsChanged = true;
                OnPropertyChanged("EpsInputTorque");
            }
        }

        [ModelMetaData("PedalPosition", Title = "Pedal", Units = "%")]
        public int? PedalPosition
        {
            get { return _pedalPosition; }
            set
            {
                if (Equals(_pedalPosition, value))
                    return;
                _pedalPosition = value;
                IsChanged = true;
                OnPropertyChanged("PedalPosition");
            }
        }

        /// <summary>
        /// Odometer is a nullable int with the unit set to metres in its metadata.
        /// </summary>
        [ModelMetaData("Odometer", Title = "Odometer", Units = "m")]
        public int? Odometer
        {
            get { return _odometer; }
            set
            {
                if (Equals(_odometer, value))
                    return;
                _odometer = value;
                IsChanged = true;
                OnPropertyChanged("Odometer");
            }
        }

        /// <summary>
        /// AllWheelDrive, Turf and ActiveDescent are three independent nullable flags, and nothing
        /// here keeps them consistent with one another.
        /// </summary>
        [ModelMetaData("AllWheelDrive", Title = "AWD")]
        public bool? AllWheelDrive
        {
            get { return _allWheelDrive; }
            set
            {
                if (Equals(_allWheelDrive, value))
                    return;
                _allWheelDrive = value;
                IsChanged = true;
                OnPropertyChanged("AllWheelDrive");
            }
        }

        [ModelMetaData("Turf", Title = "Turf")]
        public bool? Turf
        {
            get { return _turf; }
            set
            {
                if (Equals(_turf, value))
                    return;
                _turf = value;
                IsChanged = true;
                OnPropertyChanged("Turf");
            }
        }

        [ModelMetaData("ActiveDescent", Title = "ADC")]
        public bool? ActiveDescent
        {
            get { return _activeDescent; }
            set
            {
                if (Equals(_activeDescent, value))
                    return;
                _activeDescent = value;
                IsChanged = true;
                OnPropertyChanged("ActiveDescent");
            }
        }

        [ModelMetaData("EngineTemp", Title = "Engine Temp")]
        public int? EngineTemp
        {
            get { return _engineTemp; }
            set
            {
                if (Equals(_engineTemp, value))
                    return;
                _engineTemp = value;
                IsChanged = true;
                OnPropertyChanged("EngineTemp");
            }
        }

        [ModelMetaData("AirIntakeTemp", Title = "Intake Temp")]
        public int? AirIntakeTemp
        {
            get { return _airIntakeTemp; }
            set
            {
                if (Equals(_airIntakeTemp, value))
                    return;
                _airIntakeTemp = value;
                IsChanged = true;
                OnPropertyChanged("AirIntakeTemp");
            }
        }

        /// <summary>
        /// The getter is written across several lines, but it behaves exactly like the one-line
        /// getters elsewhere.
        /// </summary>
        [ModelMetaData("Barometer", Title = "Barometer", DigitsPrecision = 3, Units = "kPa")]
        public float? Barometer
        {
            get
            {
                return _barometer;
            }
            set
            {
                if (Equals(_barometer, value))
                    return;
                _barometer = value;
                IsChanged = true;
                OnPropertyChanged("Barometer");
            }
        }

        /// <summary>
        /// One digit of precision, with fake-data bounds of 20 to 80 over an 8-second cycle.
        /// </summary>
        [ModelMetaData("BatteryVoltage", Title = "Voltage", DigitsPrecision = 1, Units = "V", FakeDataLowerBound = 20, FakeDataUpperBound = 80, FakeDataSecondsPerCycle = 8)]
        public float? BatteryVoltage
        {
            get { return _batteryVoltage; }
            set
            {
                if (Equals(_batteryVoltage, value))
                    return;
                _batteryVoltage = value;
                IsChanged = true;
                OnPropertyChanged("BatteryVoltage");
            }
        }

        [ModelMetaData("GemStateOfCharge", Title = "Battery Charge", Units = "%", FakeDataLowerBound = 20, FakeDataUpperBound = 80, FakeDataSecondsPerCycle = 32)]
        public int? GemStateOfCharge
        {
            get { return _gemStateOfCharge; }
            set
            {
                if (Equals(_gemStateOfCharge, value))
                    return;
                _gemStateOfCharge = value;
                IsChanged = true;
                OnPropertyChanged("GemStateOfCharge");
            }
        }

        /// <summary>
        /// The lower and upper fake-data bounds are both 30, so the declared range collapses to a
        /// single value.
        /// </summary>
        [ModelMetaData("GemBatteryCapacity", Title = "Battery Capacity", Units = "Wh", FakeDataLowerBound = 30, FakeDataUpperBound = 30, FakeDataSecondsPerCycle = 32)]
        public int? GemBatteryCapacity
        {
            get { return _gemBatteryCapacity; }
            set
            {
                if (Equals(_gemBatteryCapacity, value))
                    return;
                _gemBatteryCapacity = value;
                IsChanged = true;
                OnPropertyChanged("GemBatteryCapacity");
            }
        }

        /// <summary>
        /// The Units text here begins with a space, as does GemPower's, unlike the other unit
        /// strings in this class.
        /// </summary>
        [ModelMetaData("GemEfficiency", Title = "Efficiency", Units = " Wh/km", FakeDataLowerBound = 31, FakeDataUpperBound = 35, FakeDataSecondsPerCycle = 32)]
        public float? GemEfficiency
        {
            get { return _gemEfficiency; }
            set
            {
                if (Equals(_gemEfficiency, value))
                    return;
                _gemEfficiency = value;
                IsChanged = true;
                OnPropertyChanged("GemEfficiency");
            }
        }

        /// <summary>
        /// The fake-data bounds are fractional, 1.5 and 2.2, so the attribute accepts non-integer
        /// bounds.
        /// </summary>
        [ModelMetaData("GemPower", Title = "Electrical Output", Units = " kw", FakeDataLowerBound = 1.5, FakeDataUpperBound = 2.2, FakeDataSecondsPerCycle = 32)]
        public float? GemPower
        {
            get { return _gemPower; }
            set
            {
                if (Equals(_gemPower, value))
                    return;
                _gemPower = value;
                IsChanged = true;
                OnPropertyChanged("GemPower");
            }
        }

        [ModelMetaData("GemMotorTemp", Title = "Motor Temp", Units = "C", FakeDataLowerBound = 25, FakeDataUpperBound = 50, FakeDataSecondsPerCycle = 32)]
        public int? GemMotorTemp
        {
            get { return _gemMotorTemp; }
            set
            {
                if (Equals(_gemMotorTemp, value))
                    return;
                _gemMotorTemp = value;
                IsChanged = true;
                OnPropertyChanged("GemMotorTemp");
            }
        }

        [ModelMetaData("GemControllerTemp", Title = "Controller Temp", Units = "C", FakeDataLowerBound = 25, FakeDataUpperBound = 50, FakeDataSecondsPerCycle = 32)]
        public int? GemControllerTemp
        {
            get { return _gemControllerTemp; }
            set
            {
                if (Equals(_gemControllerTemp, value))
                    return;
                _gemControllerTemp = value;
                IsChanged = true;
                OnPropertyChanged("GemControllerTemp");
            }
        }

        /// <summary>
        /// Current and pack voltage use the shorter 8-second cycle, while the other Gem readings
        /// use 32 seconds.
        /// </summary>
        [ModelMetaData("GemBatteryCurrent", Title = "Battery Pack Current", Units = "A", FakeDataLowerBound = 0, FakeDataUpperBound = 50, FakeDataSecondsPerCycle = 8)]
        public float? GemBatteryCurrent
        {
            get { return _gemBatteryCurrent; }
            set
            {
                if (Equals(_gemBatteryCurrent, value))
                    return;
                _gemBatteryCurrent = value;
                IsChanged = true;
                OnPropertyChanged("GemBatteryCurrent");
            }
        }

        [ModelMetaData("GemBatteryVoltage", Title = "Battery Pack Voltage", Units = "V", FakeDataLowerBound = 8, FakeDataUpperBound = 18, FakeDataSecondsPerCycle = 8)]
        public float? GemBatteryVoltage
        {
            get { return _gemBatteryVoltage; }
            set
            {
                if (Equals(_gemBatteryVoltage, value))
                    return;
                _gemBatteryVoltage = value;
                IsChanged = true;
                OnPropertyChanged("GemBatteryVoltage");
            }
        }

        [ModelMetaData("GemStateOfHealth", Title = "State of Health", Units = "%", FakeDataLowerBound = 0, FakeDataUpperBound = 100, FakeDataSecondsPerCycle = 32)]
        public int? GemStateOfHealth
        {
            get { return _gemStateOfHealth; }
            set
            {
                if (Equals(_gemStateOfHealth, value))
                    return;
                _gemStateOfHealth = value;
                IsChanged = true;
                OnPropertyChanged("GemStateOfHealth");
            }
        }

        /// <summary>
        /// This is the only bool property given fake-data bounds, set to 0 and 1.
        /// </summary>
        [ModelMetaData("GemChargeStatus", Title = "Charging Status", FakeDataLowerBound = 0, FakeDataUpperBound = 1, FakeDataSecondsPerCycle = 32)]
        public bool? GemChargeStatus
        {
            get { return _gemChargeStatus; }
            set
            {
                if (Equals(_gemChargeStatus, value))
                    return;
                _gemChargeStatus = value;
                IsChanged = true;
                OnPropertyChanged("GemChargeStatus");
            }
        }

        [ModelMetaData("GemRange", Title = "Distance to Empty", Units = "km", FakeDataLowerBound = 0, FakeDataUpperBound = 500, FakeDataSecondsPerCycle = 32)]
        public float? GemRange
        {
            get { return _gemRange; }
            set
            {
                if (Equals(_gemRange, value))
                    return;
                _gemRange = value;
                IsChanged = true;
                OnPropertyChanged("GemRange");
            }
        }

        [ModelMetaData("GemChargeTime", Title = "Charge Time Remaining", Units = "min", FakeDataLowerBound = 0, FakeDataUpperBound = 120, FakeDataSecondsPerCycle = 32)]
        public int? GemChargeTime
        {
            get { return _gemChargeTime; }
            set
            {
                if (Equals(_gemChargeTime, value))
                    return;
                _gemChargeTime = value;
                IsChanged = true;
                OnPropertyChanged("GemChargeTime");
            }
        }

        [ModelMetaData("GemEnergyUsed", Title = "AC Energy Used", Units = "kWh", FakeDataLowerBound = 0, FakeDataUpperBound = 50, FakeDataSecondsPerCycle = 32)]
        public float? GemEnergyUsed
        {
            get { return _gemEnergyUsed; }
            set
            {
                if (Equals(_gemEnergyUsed, value))
                    return;
                _gemEnergyUsed = value;
                IsChanged = true;
                OnPropertyChanged("GemEnergyUsed");
            }
        }

        /// <summary>
        /// Only replacing the list raises TroubleCodes, because ReferenceEquals ignores contents.
        /// Adding or removing entries in the existing list neither sets IsChanged nor notifies. The
        /// setter is private and is called in this class only by the constructor, so outside code
        /// can change the list only in place.
        /// </summary>
        public List<LinkTroubleCode> TroubleCodes
        {
            get { return _troubleCodes; }
            private set
            {
                if (ReferenceEquals(_troubleCodes, value))
                    return;
                _troubleCodes = value;
                IsChanged = true;
                OnPropertyChanged("TroubleCodes");
            }
        }

        /// <summary>
        /// A plain int rather than a nullable one, compared with ==; it starts at 0 and has a
        /// public setter, unlike the two collections.
        /// </summary>
        public int TroubleCodeChanges
        {
            get { return _troubleCodeChanges; }
            set
            {
                if (_troubleCodeChanges == value)
                    return;
                _troubleCodeChanges = value;
                IsChanged = true;
                OnPropertyChanged("TroubleCodeChanges");
            }
        }

        /// <summary>
        /// The same reference-only rule as TroubleCodes applies. Writing or removing entries in the
        /// existing dictionary raises no event, and the standard Dictionary Add throws on a
        /// duplicate key while the indexer overwrites it.
        /// </summary>
        public Dictionary<int, string> DataIdToMessageHexString
        {
            get { return _dataIdToHexString; }
            private set
            {
                if (ReferenceEquals(_dataIdToHexString, value))
                    return;
                _dataIdToHexString = value;
                IsChanged = true;
                OnPropertyChanged("DataIdToMessageHexString");
            }
        }

        /// <summary>
        /// The condition is inverted compared with the early-return setters, but the effect is the
        /// same: there is no event when the value is unchanged. The value starts at 0.
        /// </summary>
        public int TotalBytes
        {
            get { return _totalBytes; }
            set
            {
                if (_totalBytes != value)
                {
                    _totalBytes = value;
                    IsChanged = true;
                    OnPropertyChanged("TotalBytes");
                }
            }
        }

        public string Version
        {
            get { return _version; }
            set
            {
                // Ordinal comparison is case-sensitive and exact, and null equals null. Example:
                // "v1" to "v1" raises nothing, "v1" to "V1" raises, and null to "" raises because
                // they differ.
                if (!string.Equals(_version, value, StringComparison.Ordinal))
                {
                    _version = value;
                    IsChanged = true;
                    OnPropertyChanged("Version");
                }
            }
        }

        /// <summary>
        /// EcuData is a plain holder with auto-properties and no change notification. Editing a
        /// property on the instance held by EcuInfo is therefore invisible to PropertyChanged
        /// listeners and leaves IsChanged alone.
        /// </summary>
        public class EcuData
        {
            public string Model { get; set; }
            public string VendorPart { get; set; }
            public string EcuSerial { get; set; }
            public string Vin { get; set; }
            public string HardwarePart { get; set; }
            public string EcuPart { get; set; }
            public string ProgramVersion { get; set; }
            public string SoftwareVersion { get; set; }
            public string SoftwarePart { get; set; }

            /// <summary>
            /// Fields appear in a fixed order, and a null property prints as empty text after its
            /// equals sign, since string.Format renders null arguments as empty.
            /// </summary>
            public override string ToString()
            {
                return string.Format(@"[EcuData: Model={0}, VendorPart={1}, EcuSerial={2}, Vin={3}, HardwarePart={4}, EcuPart={5}, ProgramVersion={6}, SoftwareVersion={7}, SoftwarePart={8}]", Model, VendorPart, EcuSerial, Vin, HardwarePart, EcuPart, ProgramVersion, SoftwareVersion, SoftwarePart);
            }
        }

        /// <summary>
        /// EcuData overrides neither Equals nor the operators, so != compares references. Assigning
        /// a new instance with identical strings still raises EcuInfo, while reassigning the same
        /// instance does not.
        /// </summary>
        public EcuData EcuInfo
        {
            get { return _ecuData; }
            set
            {
                if (_ecuData != value)
                {
                    _ecuData = value;
                    IsChanged = true;
                    OnPropertyChanged("EcuInfo");
                }
            }
        }
        #endregion

        #region Events

        /// <summary>
        /// The field: target puts NonSerialized on the event's hidden delegate field. Formatters
        /// that honour the attribute then leave subscribers out when this object is serialized.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copying the delegate to a local before the null check means a handler removed on another
        /// thread between the check and the call cannot turn the call into a null dereference. The
        /// method is virtual, and every setter calls it last with a literal name matching its
        /// property.
        /// </summary>
        public virtual void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Fields

        /// <summary>
        /// Every reading field is nullable and starts as null until its setter stores a value. Null
        /// stays distinct from zero, so an unset reading and a zero reading are different states.
        /// </summary>
        private int? _rpm;

        private int? _engineLoad;

        private char? _gear;

        private char? _engineDirection;

        private float? _engineHours;

        private int? _vehicleSpeed;

        private bool? _brakeSwitch;

        private int? _throttlePosition;

        private float? _fuelRate;

        private int? _averageEconomy;

        private int? _fuelLevel;

        private int? _rpmSnow;

        private bool? _throttleRelease;

        private float? _epsInputTorque;

        private int? _pedalPosition;

        private int? _odometer;

        private bool? _allWheelDrive;

        private bool? _turf;

        private bool? _activeDescent;

        private int? _engineTemp;

        private int? _airIntakeTemp;

        private float? _barometer;

        private float? _batteryVoltage;

        /// <summary>
        /// The Gem fields are grouped without blank lines but follow the same pattern, each backing
        /// the property of matching name.
        /// </summary>
        private int? _gemStateOfCharge;
        private int? _gemBatteryCapacity;
        private float? _gemEfficiency;
        private float? _gemPower;
        private int? _gemMotorTemp;
        private int? _gemControllerTemp;
        private float? _gemBatteryCurrent;
        private float? _gemBatteryVoltage;
        private int? _gemStateOfHealth;
        private bool? _gemChargeStatus;
        private float? _gemRange;
        private int? _gemChargeTime;
        private float? _gemEnergyUsed;

        /// <summary>
        /// Set in the constructor and never null afterwards, because the only assignment to the
        /// property comes from the constructor.
        /// </summary>
        private List<LinkTroubleCode> _troubleCodes;

        private int _troubleCodeChanges;

        /// <summary>
        /// Backs DataIdToMessageHexString despite the shorter field name.
        /// </summary>
        private Dictionary<int, string> _dataIdToHexString;

        /// <summary>
        /// Starts at 0, so setting TotalBytes to 0 on a fresh object raises nothing.
        /// </summary>
        private int _totalBytes;

        /// <summary>
        /// Starts as null, and the getter returns null until a Version is assigned.
        /// </summary>
        private string _version;

        /// <summary>
        /// Null until EcuInfo is set, so callers must check for null before reading its properties.
        /// </summary>
        private EcuData _ecuData;

        #endregion
    }
}
