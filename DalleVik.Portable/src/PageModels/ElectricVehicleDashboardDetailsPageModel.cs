/*
 * Keeps a detail dashboard view in step with live vehicle telemetry that arrives through a link
 * data handler. The constructor subscribes to link state events and then starts the connection.
 * Each NewData event copies every reading into a bindable property, and a reading that is absent
 * becomes zero, a null character or false. Navigation looks up the user's first compatible
 * electric vehicle and stores its efficiency statistics, which the telemetry handler then
 * reformats on each packet. All efficiency values go through one formatter, which picks metric or
 * imperial units from configuration at the moment it is called.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.BluetoothLink;
using DalleVik.Portable.Models;
using DalleVik.Portable.Storage;
using Splat;

namespace DalleVik.Portable.PageModels
{
    /// <summary>
    /// Page model for the telemetry data screen when viewing a electric vehicle.
    /// </summary>
    public class ElectricVehicleDashboardDetailsPageModel : PageModelBase, IEnableLogger
    {
        /// <summary>
        /// Stores both dependencies, subscribes to link events and starts the link. The handler is
        /// attached before Connect is called, so any event raised once connecting begins reaches
        /// HandleLinkConnectionChanged. Swapping the two steps could lose the earliest data.
        /// Connect also runs last, after every field is assigned, so a handler call made straight
        /// away finds the repository and initial values in place.
        /// </summary>
        public ElectricVehicleDashboardDetailsPageModel(ILinkDataHandler linkDataHandler, UserRepository userRepo)
        {
            this.linkDataHandler = linkDataHandler;
            this.linkDataHandler.LinkStateChanged += HandleLinkConnectionChanged;

            this.userRepo = userRepo;

            // Going through the setter, the name changes from null to an empty string and raises a
            // notification, so bindings show blank text rather than null. VehicleModel and the
            // three efficiency strings stay null until they are first set.
            this.VehicleName = string.Empty;

            // Null means no efficiency statistics are known yet. While it stays null, the
            // telemetry handler leaves MinEfficiency and MaxEfficiency untouched.
            this.rangeStats = null;

            // Called last so the page model is fully built before any data can arrive.
            linkDataHandler.Connect();
        }

        /// <summary>
        /// Each bound property below follows this shape: the setter stores the value and raises a
        /// change notification only when the value differs. A packet that repeats the last reading
        /// therefore causes no UI refresh. The string passed to RaisePropertyChanged must match the
        /// property name exactly, or bindings will not update.
        /// </summary>
        public int RpmCell {
            get { return this.rpmCell; }
            set {
                if (this.rpmCell != value)
                {
                    this.rpmCell = value;
                    this.RaisePropertyChanged("RpmCell");
                }
            }
        }

        public int EngineLoadCell {
            get { return this.engineLoadCell; }
            set {
                if (this.engineLoadCell != value)
                {
                    this.engineLoadCell = value;
                    this.RaisePropertyChanged("EngineLoadCell");
                }
            }
        }

        /// <summary>
        /// Holds '\0' whenever the packet carries no gear reading, so a view cannot tell a missing
        /// gear from a null character.
        /// </summary>
        public char GearCell {
            get { return this.gearCell; }
            set {
                if (this.gearCell != value)
                {
                    this.gearCell = value;
                    this.RaisePropertyChanged("GearCell");
                }
            }
        }

        public char DirectionCell {
            get { return this.directionCell; }
            set {
                if (this.directionCell != value)
                {
                    this.directionCell = value;
                    this.RaisePropertyChanged("DirectionCell");
                }
            }
        }

        /// <summary>
        /// Floats are compared exactly. Going from 12.5 to 12.5001 counts as a change and raises a
        /// notification.
        /// </summary>
        public float HoursCell {
            get { return this.hoursCell; }
            set {
                if (this.hoursCell != value)
                {
                    this.hoursCell = value;
                    this.RaisePropertyChanged("HoursCell");
                }
            }
        }

        /// <summary>
        /// Compared with the Speed type's own != operator; whatever equality that type defines
        /// decides whether a notification is raised.
        /// </summary>
        public Speed SpeedCell {
            get { return this.speedCell; }
            set {
                if (this.speedCell != value) {
                    this.speedCell = value;
                    this.RaisePropertyChanged("SpeedCell");
                }
            }
        }

        /// <summary>
        /// Fed from the BrakeSwitch reading, and false when that reading is absent.
        /// </summary>
        public bool BreakSwitchCell {
            get { return this.breakSwitchCell; }
            set {
                if (this.breakSwitchCell != value)
                {
                    this.breakSwitchCell = value;
                    this.RaisePropertyChanged("BreakSwitchCell");
                }
            }
        }

        public int ThrottlePositionCell {
            get { return this.throttlePositionCell; }
            set {
                if (this.throttlePositionCell != value) {
                    this.throttlePositionCell = value;
                    this.RaisePropertyChanged("ThrottlePositionCell");
                }
            }
        }

        public int AverageEconomyCell {
            get { return this.averageEconomyCell; }
            set {
                if (this.averageEconomyCell != value) {
                    this.averageEconomyCell = value;
                    this.RaisePropertyChanged("AverageEconomyCell");
                }
            }
        }

        public int FuelLevelCell {
            get { return this.fuelLevelCell; }
            set {
                if (this.fuelLevelCell != value) {
                    this.fuelLevelCell = value;
                    this.RaisePropertyChanged("FuelLevelCell");
                }
            }
        }

        public int SnowRpmCell {
            get { return this.snowRpmCell; }
            set {
                if (this.snowRpmCell != value) {
                    this.snowRpmCell = value;
                    this.RaisePropertyChanged("SnowRpmCell");
                }
            }
        }

        public bool ThrottleReleaseCell {
            get { return this.throttleReleaseCell; }
            set {
                if (this.throttleReleaseCell != value) {
                    this.throttleReleaseCell = value;
                    this.RaisePropertyChanged("ThrottleReleaseCell");
                }
            }
        }

        public float EpsTorqueCell {
            get { return this.epsTorqueCell; }
            set {
                if (this.epsTorqueCell != value) {
                    this.epsTorqueCell = value;
                    this.RaisePropertyChanged("EpsTorqueCell");
                }
            }
        }

        public int PedalCell {
            get { return this.pedalCell; }
            set {
                if (this.pedalCell != value) {
                    this.pedalCell = value;
                    this.RaisePropertyChanged("PedalCell");
                }
            }
        }

        /// <summary>
        /// Keeps its previous value for any packet in which the handler skips the odometer update.
        /// </summary>
        public Distance OdometerCell {
            get { return this.odometerCell; }
            set {
                if (this.odometerCell != value){
                    this.odometerCell = value;
                    this.RaisePropertyChanged("OdometerCell");
                }
            }
        }

        public bool AwdCell {
            get { return this.awdCell; }
            set {
                if (this.awdCell != value) {
                    this.awdCell = value;
                    this.RaisePropertyChanged("AwdCell");
                }
            }
        }

        public bool TurfCell {
            get { return this.turfCell; }
            set {
                if (this.turfCell != value) {
                    this.turfCell = value;
                    this.RaisePropertyChanged("TurfCell");
                }
            }
        }

        public bool AdcCell {
            get { return this.adcCell; }
            set {
                if (this.adcCell != value) {
                    this.adcCell = value;
                    this.RaisePropertyChanged("AdcCell");
                }
            }
        }

        public Temperature EngineTempCell {
            get { return this.engineTempCell; }
            set {
                if (this.engineTempCell != value) {
                    this.engineTempCell = value;
                    this.RaisePropertyChanged("EngineTempCell");
                }
            }
        }

        public Temperature AirIntakeTempCell
        {
            get { return this.airIntakeTempCell; }
            set {
                if (this.airIntakeTempCell != value) {
                    this.airIntakeTempCell = value;
                    this.RaisePropertyChanged("AirIntakeTempCell");
                }
            }
        }

        public float BarometerCell {
            get { return this.barometerCell; }
            set {
                if (this.barometerCell != value) {
                    this.barometerCell = value;
                    this.RaisePropertyChanged("BarometerCell");
                }
            }
        }

        public float BatteryVoltageCell {
            get { return this.batteryVoltageCell; }
            set {
                if (this.batteryVoltageCell != value) {
                    this.batteryVoltageCell = value;
                    this.RaisePropertyChanged("BatteryVoltageCell");
                }
            }
        }

        public int BatteryChargeCell {
            get { return this.batteryChargeCell; }
            set {
                if (this.batteryChargeCell != value) {
                    this.batteryChargeCell = value;
                    this.RaisePropertyChanged("BatteryChargeCell");
                }
            }
        }

        public int BatteryCapacityCell {
            get { return this.batteryCapacityCell; }
            set {
                if (this.batteryCapacityCell != value) {
                    this.batteryCapacityCell = value;
                    this.RaisePropertyChanged("BatteryCapacityCell");
                }
            }
        }

        public float ElectricalOutputCell {
            get { return this.electricalOutputCell; }
            set {
                if (this.electricalOutputCell != value) {
                    this.electricalOutputCell = value;
                    this.RaisePropertyChanged("ElectricalOutputCell");
                }
            }
        }

        public Temperature MotorTempCell {
            get { return this.motorTempCell; }
            set {
                if (this.motorTempCell != value) {
                    this.motorTempCell = value;
                    this.RaisePropertyChanged("MotorTempCell");
                }
            }
        }

        public Temperature ControllerTempCell {
            get { return this.controllerTempCell; }
            set {
                if (this.controllerTempCell != value) {
                    this.controllerTempCell = value;
                    this.RaisePropertyChanged("ControllerTempCell");
                }
            }
        }

        public float BatteryPackCurrentCell {
            get { return this.batteryPackCurrentCell; }
            set {
                if (this.batteryPackCurrentCell != value) {
                    this.batteryPackCurrentCell = value;
                    this.RaisePropertyChanged("BatteryPackCurrentCell");
                }
            }
        }

        public float BatteryPackVoltageCell {
            get { return this.batteryPackVoltageCell; }
            set {
                if (this.batteryPackVoltageCell != value) {
                    this.batteryPackVoltageCell = value;
                    this.RaisePropertyChanged("BatteryPackVoltageCell");
                }
            }
        }

        public int StateOfHealthCell {
            get { return this.stateOfHealthCell; }
            set {
                if (this.stateOfHealthCell != value) {
                    this.stateOfHealthCell = value;
                    this.RaisePropertyChanged("StateOfHealthCell");
                }
            }
        }

        public bool ChargingStatusCell {
            get { return this.chargingStatusCell; }
            set {
                if (this.chargingStatusCell != value) {
                    this.chargingStatusCell = value;
                    this.RaisePropertyChanged("ChargingStatusCell");
                }
            }
        }

        /// <summary>
        /// Built from a kilometre value by the handler, and zero kilometres when the range reading
        /// is absent.
        /// </summary>
        public Distance RangeCell {
            get { return this.rangeCell; }
            set {
                if (this.rangeCell != value) {
                    this.rangeCell = value;
                    this.RaisePropertyChanged("RangeCell");
                }
            }
        }

        public int ChargeTimeRemainingCell {
            get { return this.chargeTimeRemainingCell; }
            set {
                if (this.chargeTimeRemainingCell != value) {
                    this.chargeTimeRemainingCell = value;
                    this.RaisePropertyChanged("ChargeTimeRemainingCell");
                }
            }
        }

        public float AcEnergyUsedCell {
            get { return this.acEnergyUsedCell; }
            set {
                if (this.acEnergyUsedCell != value) {
                    this.acEnergyUsedCell = value;
                    this.RaisePropertyChanged("AcEnergyUsedCell");
                }
            }
        }

        /// <summary>
        /// Strings are compared ordinally. A change only in letter case, such as "gem" to "GEM",
        /// counts as new and raises a notification, while null compared with null counts as
        /// unchanged.
        /// </summary>
        public string VehicleName {
            get { return this.vehicleName; }
            set {
                if (!String.Equals(this.vehicleName, value, StringComparison.Ordinal)) {
                    this.vehicleName = value;
                    this.RaisePropertyChanged("VehicleName");
                }
            }
        }

        public string VehicleModel {
            get { return this.vehicleModel; }
            set {
                if (!String.Equals(this.vehicleModel, value, StringComparison.Ordinal)) {
                    this.vehicleModel = value;
                    this.RaisePropertyChanged("VehicleModel");
                }
            }
        }

        /// <summary>
        /// Set on every packet from the live efficiency reading, already formatted with its unit
        /// suffix.
        /// </summary>
        public string Efficiency {
            get { return this.efficiency; }
            set {
                if (!String.Equals(this.efficiency, value, StringComparison.Ordinal)) {
                    this.efficiency = value;
                    this.RaisePropertyChanged("Efficiency");
                }
            }
        }

        /// <summary>
        /// Set at navigation and again after each packet from the stored statistics. A change of
        /// unit setting therefore shows up at the next packet without navigating again.
        /// </summary>
        public string MinEfficiency {
            get { return this.minEfficiency; }
            set {
                if (!String.Equals(this.minEfficiency, value, StringComparison.Ordinal)) {
                    this.minEfficiency = value;
                    this.RaisePropertyChanged("MinEfficiency");
                }
            }
        }

        public string MaxEfficiency {
            get { return this.maxEfficiency; }
            set {
                if (!String.Equals(this.maxEfficiency, value, StringComparison.Ordinal)) {
                    this.maxEfficiency = value;
                    this.RaisePropertyChanged("MaxEfficiency");
                }
            }
        }

        /// <summary>
        /// Looks up the current user's vehicles and fills the name, model and efficiency range for
        /// the first vehicle the dashboard page model accepts. When the user, the vehicle list, a
        /// matching vehicle or its statistics is missing, the method returns without changing any
        /// property. Earlier values and any stored statistics then remain.
        /// </summary>
        protected override async Task OnNavigatedTo(PageModelNavigationEventArgs navEventArgs)
        {
            // Lookup efficiency stats for vehicle
            var user = await this.userRepo.Get(false);
            if ((user != null) && (user.Vehicles != null)) {
                // Only the first compatible vehicle is used; any later compatible vehicles are
                // ignored.
                var electricVehicle = user.Vehicles.FirstOrDefault(v => ElectricVehicleDashboardPageModel.IsCompatibleData(v));
                if (electricVehicle != null) {
                    var vehicleRangeStats = ElectricVehicleDashboardPageModel.GetVehicleEfficiencyStats(electricVehicle);
                    // Logged as soon as a compatible vehicle is found, even if the statistics
                    // lookup that follows returned null.
                    this.Log().Info("Vehicle: " + electricVehicle.Model);
                    if (vehicleRangeStats != null) {
                        this.VehicleName = electricVehicle.Name;
                        this.VehicleModel = electricVehicle.Model;
                        this.MinEfficiency = FormatEfficiency(vehicleRangeStats.MinEfficiency);
                        this.MaxEfficiency = FormatEfficiency(vehicleRangeStats.MaxEfficiency);
                        // Storing the statistics lets the telemetry handler refresh the minimum
                        // and maximum on later packets. Until this line runs, that refresh is
                        // skipped.
                        this.rangeStats = vehicleRangeStats;
                    }
                }
            }
        }

        /// <summary>
        /// Turns an efficiency in watt-hours per kilometre into display text rounded to whole
        /// numbers. For example, 152.6 in metric gives "153 Wh/km". In imperial it is first
        /// multiplied by meters per mile and then by 0.001, which scales per kilometre to per mile.
        /// </summary>
        private static string FormatEfficiency(double efficiencyWhPerKm)
        {
            // The static setting is read on every call, so switching units changes the text at the
            // next call and not before.
            if (Configuration.StaticUseMetricUnits)
            {
                return string.Format("{0:F0} Wh/km", efficiencyWhPerKm);
            }
            // convert Wh/km to Wh/mi
            double efficiencyWhPerMi = efficiencyWhPerKm * Distance.MetersPerMile * 0.001;
            // Taking a mile as 1609.344 m, 150 Wh/km becomes 150 × 1609.344 × 0.001 = 241.4, shown
            // as "241 Wh/mi".
            return string.Format("{0:F0} Wh/mi", efficiencyWhPerMi);
        }

        /// <summary>
        /// Maps one telemetry packet onto the bound properties. Each nullable reading falls back to
        /// a default (zero, '\0' or false), so a missing reading looks the same as a real zero.
        /// Properties are set in sequence, and each raises its own notification only if its value
        /// changed.
        /// </summary>
        private void HandleLinkConnectionChanged(object sender, LinkStateChangedEventArgs linkArgs)
        {
            // Only NewData is handled. Every other link event type falls through the switch and
            // changes nothing.
            switch (linkArgs.LinkEventType) {
                case LinkEventType.NewData:
                    //
                    // Standard vehicle attributes
                    //
                    RpmCell = linkArgs.LinkData.Rpm ?? 0;
                    EngineLoadCell = linkArgs.LinkData.EngineLoad ?? 0;
                    GearCell = linkArgs.LinkData.Gear ?? '\0';
                    DirectionCell = linkArgs.LinkData.EngineDirection ?? '\0';
                    HoursCell = linkArgs.LinkData.EngineHours ?? 0.0f;
                    // The raw speed is read as kilometres per hour, and an absent reading becomes
                    // 0 km/h.
                    SpeedCell = Speed.InKilometersPerHour(linkArgs.LinkData.VehicleSpeed ?? 0);
                    BreakSwitchCell = linkArgs.LinkData.BrakeSwitch ?? false;
                    ThrottlePositionCell = linkArgs.LinkData.ThrottlePosition ?? 0;
                    AverageEconomyCell = linkArgs.LinkData.AverageEconomy ?? 0;
                    FuelLevelCell = linkArgs.LinkData.FuelLevel ?? 0;
                    SnowRpmCell = linkArgs.LinkData.RpmSnow ?? 0;
                    ThrottleReleaseCell = linkArgs.LinkData.ThrottleRelease ?? false;
                    EpsTorqueCell = linkArgs.LinkData.EpsInputTorque ?? 0.0f;
                    PedalCell = linkArgs.LinkData.PedalPosition ?? 0;
                    // When the reading is exactly 32768, the update is skipped and OdometerCell
                    // keeps its last value. A null reading passes the test, because a lifted
                    // comparison of null with 32768 is not equal, and it then sets the odometer to
                    // 0 m.
                    if ((linkArgs.LinkData.Odometer != 32768) ||
                        (linkArgs.LinkData.Odometer == null)) {
                        // The raw odometer value is read as metres.
                        OdometerCell = Distance.InMeters(linkArgs.LinkData.Odometer ?? 0);
                    }
                    AwdCell = linkArgs.LinkData.AllWheelDrive ?? false;
                    TurfCell = linkArgs.LinkData.Turf ?? false;
                    AdcCell = linkArgs.LinkData.ActiveDescent ?? false;
                    // Temperatures are read as degrees Celsius, and an absent reading becomes 0
                    // °C.
                    EngineTempCell = Temperature.InCelsius(linkArgs.LinkData.EngineTemp ?? 0);
                    AirIntakeTempCell = Temperature.InCelsius(linkArgs.LinkData.AirIntakeTemp ?? 0);
                    BarometerCell = linkArgs.LinkData.Barometer ?? 0.0f;
                    BatteryVoltageCell = linkArgs.LinkData.BatteryVoltage ?? 0.0f;
                    
                    //
                    // GEM derived attributes
                    //
                    BatteryChargeCell = linkArgs.LinkData.GemStateOfCharge ?? 0;
                    BatteryCapacityCell = linkArgs.LinkData.GemBatteryCapacity ?? 0;
                    // A missing efficiency reading still goes through the formatter, giving "0
                    // Wh/km" or "0 Wh/mi" rather than an empty string.
                    Efficiency = FormatEfficiency(linkArgs.LinkData.GemEfficiency ?? 0);
                    ElectricalOutputCell = linkArgs.LinkData.GemPower ?? 0.0f;
                    MotorTempCell = Temperature.InCelsius(linkArgs.LinkData.GemMotorTemp ?? 0);
                    ControllerTempCell = Temperature.InCelsius(linkArgs.LinkData.GemControllerTemp ?? 0);
                    BatteryPackCurrentCell = linkArgs.LinkData.GemBatteryCurrent ?? 0.0f;
                    BatteryPackVoltageCell = linkArgs.LinkData.GemBatteryVoltage ?? 0.0f;
                    StateOfHealthCell = linkArgs.LinkData.GemStateOfHealth ?? 0;
                    ChargingStatusCell = linkArgs.LinkData.GemChargeStatus ?? false;
                    // Range arrives as a float in kilometres. Zero is used when it is absent.
                    RangeCell = Distance.InKilometers(linkArgs.LinkData.GemRange ?? 0.0f);
                    ChargeTimeRemainingCell = linkArgs.LinkData.GemChargeTime ?? 0;
                    AcEnergyUsedCell = linkArgs.LinkData.GemEnergyUsed ?? 0.0f;
                    // The stored statistics are reformatted on every packet, so the minimum and
                    // maximum follow the current unit setting. The setters raise no notification
                    // when the text is unchanged.
                    if (rangeStats != null) {
                        this.MinEfficiency = FormatEfficiency(rangeStats.MinEfficiency);
                        this.MaxEfficiency = FormatEfficiency(rangeStats.MaxEfficiency);
                    }
                    break;
            }
        }

        /// <summary>
        /// Kept for the life of the page model. The constructor attaches
        /// HandleLinkConnectionChanged to it and starts its connection.
        /// </summary>
        private readonly ILinkDataHandler linkDataHandler;
        /// <summary>
        /// Queried at each navigation to find the user's vehicles.
        /// </summary>
        private readonly UserRepository userRepo;
        /// <summary>
        /// Set only in OnNavigatedTo, and only when statistics were found. It stays null otherwise.
        /// </summary>
        private EfficiencyStats rangeStats;

        /// <summary>
        /// Backing fields for the telemetry properties. Write them only through the properties, or
        /// bound views will not be notified of the change.
        /// </summary>
        private int rpmCell;
        private int engineLoadCell;
        private char gearCell;
        private char directionCell;
        private float hoursCell;
        private Speed speedCell;
        private bool breakSwitchCell;
        private int throttlePositionCell;
        private int averageEconomyCell;
        private int fuelLevelCell;
        private int snowRpmCell;
        private bool throttleReleaseCell;
        private float epsTorqueCell;
        private int pedalCell;
        private Distance odometerCell;
        private bool awdCell;
        private bool turfCell;
        private bool adcCell;
        private Temperature engineTempCell;
        private Temperature airIntakeTempCell;
        private float barometerCell;
        private float batteryVoltageCell;
        private int batteryChargeCell;
        private int batteryCapacityCell;
        private float electricalOutputCell;
        private Temperature motorTempCell;
        private Temperature controllerTempCell;
        private float batteryPackCurrentCell;
        private float batteryPackVoltageCell;
        private int stateOfHealthCell;
        private bool chargingStatusCell;
        private Distance rangeCell;
        private int chargeTimeRemainingCell;
        private float acEnergyUsedCell;
        /// <summary>
        /// Backing fields for the text properties. The vehicle name is the only one made non-null
        /// by the constructor.
        /// </summary>
        private string vehicleName;
        private string vehicleModel;
        private string efficiency;
        private string minEfficiency;
        private string maxEfficiency;
    }
}
