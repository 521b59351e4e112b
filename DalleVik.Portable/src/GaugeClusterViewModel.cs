/*
 * Drives a cluster of gauges from two sources: vehicle data from a link handler resolved from the
 * IoC container, and location messages received on the main thread. Link events fill the engine
 * gauges and set IsLinkAvailable. UpdateLinkAvailable uses that flag to show either the link
 * gauges or the GPS compass and speed gauges. Each gauge change goes through one of three
 * UpdateGauge overloads, which format the value and units or hide the gauge on null. Property
 * setters raise PropertyChanged only when the stored reference or value actually changes.
 */
using System;
using System.ComponentModel;
using DalleVik.Portable.BluetoothLink;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.Services;
using Splat;
using TinyIoC;
using Xamarin.Forms;

namespace DalleVik.Portable
{
    public class GaugeClusterViewModel : IMessenger, IEnableLogger, INotifyPropertyChanged
    {
        /// <summary>
        /// Eight points 45 degrees apart, in clockwise order from north, so HandleGpsUpdate can
        /// turn a rounded heading into an index 0 to 7.
        /// </summary>
        private readonly string[] compassPoints = new[] { "N", "NE", "E", "SE", "S", "SW", "W", "NW" };
        private ILinkDataHandler linkDataHandler;

        private GaugeViewModel compass;
        private GaugeViewModel gpsSpeed;
        private GaugeViewModel vehicleSpeed;
        private GaugeViewModel rpm;
        private GaugeViewModel fuel;
        private GaugeViewModel airIntakeTemp;
        private GaugeViewModel engineTemp;
        private GaugeViewModel gear;
        private GaugeViewModel battery;
        private bool isLinkAvailable;

        /// <summary>
        /// The gauges are created first because UpdateLinkAvailable and the zeroing methods below
        /// dereference each of them.
        /// </summary>
        public GaugeClusterViewModel()
        {
            Compass = new GaugeViewModel { Icon = "DalleVik.Portable.Resources.GaugesCompass.png" };
            VehicleSpeed = new GaugeViewModel { Icon = "DalleVik.Portable.Resources.GaugesSpeed.png" };
            GpsSpeed = new GaugeViewModel { Icon = "DalleVik.Portable.Resources.GaugesSpeed.png" };
            Rpm = new GaugeViewModel { Icon = "DalleVik.Portable.Resources.GaugesRpm.png" };
            Fuel = new GaugeViewModel { Icon = "DalleVik.Portable.Resources.GaugesFuel.png" };
            AirIntakeTemp = new GaugeViewModel { Icon = "DalleVik.Portable.Resources.GaugesAirIntakeTemp.png" };
            EngineTemp = new GaugeViewModel { Icon = "DalleVik.Portable.Resources.GaugesEngineTemp.png" };
            Gear = new GaugeViewModel { Icon = "DalleVik.Portable.Resources.GaugesGear.png" };
            Battery = new GaugeViewModel { Icon = "DalleVik.Portable.Resources.GaugesBattery.png" };

            // The handler comes from the container, so it must be registered before this view
            // model is constructed.
            linkDataHandler = TinyIoCContainer.Current.Resolve<ILinkDataHandler>();

            // event handler must not be anonymous
            linkDataHandler.LinkStateChanged += HandleLinkConnectionChanged;

            // The field already defaults to false, so this raises nothing; UpdateLinkAvailable
            // then sets the starting visibility: GPS gauges shown, link gauges hidden.
            IsLinkAvailable = false;
            UpdateLinkAvailable();
            ZeroLinkGauges();
            ZeroGpsGauges();

            // Subscribing last means no GPS message can reach HandleGpsUpdate before the gauges
            // have been zeroed.
            this.SubscribeOnMainThread<LocationUpdateMessage>(msg => HandleGpsUpdate(msg));
        }

        public GaugeViewModel Compass
        {
            get { return compass; }
            set
            {
                // Assigning the same instance raises nothing; only a new GaugeViewModel notifies
                // bindings. Every gauge property below follows this pattern.
                if (ReferenceEquals(compass, value))
                    return;
                compass = value;
                OnPropertyChanged("Compass");
            }
        }

        public GaugeViewModel GpsSpeed
        {
            get { return gpsSpeed; }
            set
            {
                if (ReferenceEquals(gpsSpeed, value))
                    return;
                gpsSpeed = value;
                OnPropertyChanged("GpsSpeed");
            }
        }

        public GaugeViewModel VehicleSpeed
        {
            get { return vehicleSpeed; }
            set
            {
                if (ReferenceEquals(vehicleSpeed, value))
                    return;
                vehicleSpeed = value;
                OnPropertyChanged("VehicleSpeed");
            }
        }

        public GaugeViewModel Rpm
        {
            get { return rpm; }
            set
            {
                if (ReferenceEquals(rpm, value))
                    return;
                rpm = value;
                OnPropertyChanged("Rpm");
            }
        }

        public GaugeViewModel Fuel
        {
            get { return fuel; }
            set
            {
                if (ReferenceEquals(fuel, value))
                    return;
                fuel = value;
                OnPropertyChanged("Fuel");
            }
        }

        public GaugeViewModel AirIntakeTemp
        {
            get { return airIntakeTemp; }
            set
            {
                if (ReferenceEquals(airIntakeTemp, value))
                    return;
                airIntakeTemp = value;
                OnPropertyChanged("AirIntakeTemp");
            }
        }

        public GaugeViewModel EngineTemp
        {
            get { return engineTemp; }
            set
            {
                if (ReferenceEquals(engineTemp, value))
                    return;
                engineTemp = value;
                OnPropertyChanged("EngineTemp");
            }
        }

        public GaugeViewModel Gear
        {
            get { return gear; }
            set
            {
                if (ReferenceEquals(gear, value))
                    return;
                gear = value;
                OnPropertyChanged("Gear");
            }
        }

        public GaugeViewModel Battery
        {
            get { return battery; }
            set
            {
                if (ReferenceEquals(battery, value))
                    return;
                battery = value;
                OnPropertyChanged("Battery");
            }
        }

        public bool IsLinkAvailable
        {
            get { return isLinkAvailable; }
            set
            {
                if (isLinkAvailable == value)
                    return;
                isLinkAvailable = value;
                OnPropertyChanged("IsLinkAvailable");
            }
        }

        /// <summary>
        /// Progress is reported back only through LinkStateChanged, which
        /// HandleLinkConnectionChanged handles.
        /// </summary>
        public void ConnectToLink()
        {
            linkDataHandler.Connect();
        }

        /// <summary>
        /// Puts the link gauges into their idle state, for example Rpm shows "0", Battery "0.0" and
        /// Gear "-".
        /// </summary>
        private void ZeroLinkGauges()
        {
            UpdateGauge(VehicleSpeed, default(Speed), UserUnits.MphKph);
            UpdateGauge(AirIntakeTemp, default(Temperature), UserUnits.oFoC);
            UpdateGauge(EngineTemp, default(Temperature), UserUnits.oFoC);
            UpdateGauge(Rpm, 0, "RPM");
            UpdateGauge(Fuel, 0, "%");
            UpdateGauge(Battery, 0, "V", "0.0");
            UpdateGauge(Gear, "-");
        }

        private void ZeroGpsGauges()
        {
            UpdateGauge(Compass, "--");
            UpdateGauge(GpsSpeed, default(Speed), UserUnits.MphKph);
        }

        private void HandleLinkConnectionChanged(object sender, LinkStateChangedEventArgs linkArgs)
        {
            switch (linkArgs.LinkEventType)
            {
                // The nullable speed and temperatures update only when present, so a missing
                // reading keeps the last shown value. The other fields are passed straight
                // through, and a null among them hides that gauge.
                case LinkEventType.NewData:
                    var data = linkArgs.LinkData;

                    if (data.VehicleSpeed.HasValue)
                        UpdateGauge(VehicleSpeed, Speed.InKilometersPerHour(data.VehicleSpeed.Value), UserUnits.MphKph);

                    if (data.AirIntakeTemp.HasValue)
                        UpdateGauge(AirIntakeTemp, Temperature.InCelsius(data.AirIntakeTemp.Value), UserUnits.oFoC);

                    if (data.EngineTemp.HasValue)
                        UpdateGauge(EngineTemp, Temperature.InCelsius(data.EngineTemp.Value), UserUnits.oFoC);

                    UpdateGauge(Rpm, data.RpmSnow, "RPM");
                    UpdateGauge(Fuel, data.FuelLevel, "%");
                    UpdateGauge(Battery, data.BatteryVoltage, "V", "0.0");
                    UpdateGauge(Gear, data.Gear);

                    // Data arriving marks the link available even if no Connected event came
                    // first.
                    IsLinkAvailable = true;
                    UpdateLinkAvailable();

                    break;

                case LinkEventType.Connected:
                    IsLinkAvailable = true;
                    UpdateLinkAvailable();
                    break;

                case LinkEventType.Disconnected:
                    IsLinkAvailable = false;
                    UpdateLinkAvailable();
                    ZeroLinkGauges();
                    break;
                // Connecting and failure are treated like a disconnect: link gauges are hidden and
                // reset to their idle values.
                case LinkEventType.Connecting:
                case LinkEventType.ConnectFailure:
                    IsLinkAvailable = false;
                    UpdateLinkAvailable();
                    ZeroLinkGauges();
                    break;
            }
        }

        private void HandleGpsUpdate(LocationUpdateMessage message)
        {
            if (message.Heading.HasValue)
            {
                // Banker's rounding and masking with 7 wrap the index. For example, 200 degrees
                // gives 4.44, which rounds to 4 ("S"). 350 gives 7.78, which rounds to 8 and masks
                // to 0 ("N"). 22.5 gives 0.5, which rounds to 0 ("N"). -90 gives -2, which masks
                // to 6 ("W").
                var index = (int)Math.Round(message.Heading.Value.Degrees / 45f) & 7;
                var compassPoint = compassPoints[index];
                UpdateGauge(Compass, compassPoint);
            }

            // only use GPS speed if the link is not giving us any data
            if (!IsLinkAvailable)
            {
                // GpsSpeed is hidden anyway while the link is available, so skipping the update
                // there loses nothing visible.
                if (message.Speed.HasValue)
                {
                    UpdateGauge(GpsSpeed, message.Speed.Value, UserUnits.MphKph);
                }
            }
        }

        /// <summary>
        /// The link gauges and the GPS gauges are always shown as opposites. Fuel is also hidden
        /// for the SNO build even when the link is up.
        /// </summary>
        private void UpdateLinkAvailable()
        {
            var visible = IsLinkAvailable;
            AirIntakeTemp.IsVisible = visible;
            Battery.IsVisible = visible;
            EngineTemp.IsVisible = visible;
            Fuel.IsVisible = visible && AppConfig.AppSku != AppSku.SNO;
            Gear.IsVisible = visible;
            Rpm.IsVisible = visible;
            VehicleSpeed.IsVisible = visible;
            GpsSpeed.IsVisible = !visible;
            Compass.IsVisible = !visible;
        }

        /// <summary>
        /// Text gauges show the value's ToString with no units. A null hides the gauge, and only
        /// UpdateLinkAvailable sets IsVisible back to true.
        /// </summary>
        private void UpdateGauge(GaugeViewModel gauge, object value)
        {
            if (ReferenceEquals(value, null))
            {
                gauge.IsVisible = false;
            }
            else
            {
                gauge.Value = value.ToString();
                gauge.Units = string.Empty;
            }
        }

        /// <summary>
        /// The format is spliced into a composite format string. With the default "#,##0", 1234.6
        /// becomes "1,235"; with "0.0", 12.34 becomes "12.3". Separators follow the current
        /// culture.
        /// </summary>
        private void UpdateGauge(GaugeViewModel gauge, object rawValue, string units, string format = "#,##0")
        {
            if (ReferenceEquals(rawValue, null))
            {
                gauge.IsVisible = false;
            }
            else
            {
                gauge.Value = string.Format("{0:" + format + "}", rawValue);
                gauge.Units = units;
            }
        }

        /// <summary>
        /// Conversion into the user's chosen units and the matching unit label are both delegated
        /// to UserUnitsConverter.
        /// </summary>
        private void UpdateGauge(GaugeViewModel gauge, object rawValue, UserUnits units, string format = "#,##0")
        {
            if (ReferenceEquals(rawValue, null))
            {
                gauge.IsVisible = false;
            }
            else
            {
                gauge.Value = UserUnitsConverter.Number(rawValue, units, format);
                gauge.Units = UserUnitsConverter.Units(units);
            }
        }

        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised synchronously; the null check covers the case where nothing is bound.
        /// </summary>
        public virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
