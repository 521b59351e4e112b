/*
 * Models a generator as garage equipment that carries connected telemetry data, a power status and
 * a connection flag. Each setter returns early when the new value equals the current one;
 * otherwise it sets IsChanged and raises property-changed notifications. Clone and Parse both make
 * a JSON round trip with Newtonsoft.Json, so only serialized members carry over. PowerStatus and
 * IsConnected are marked JsonIgnore and come back at their defaults.
 */
using Newtonsoft.Json;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models.Gauge;

namespace DalleVik.Portable.Models
{
    public class Generator : Equipment, IGarageable, ICloneable<Generator>
    {
        #region Constructors

        public Generator()
        {
            // Equipment Default
            AppSku = AppSku.ORV;
        }

        #endregion
        [JsonIgnore]
        public override IConnectedData ConnectedDataProperties => ConnectedGeneratorData;

        #region Helper Members

        [JsonProperty(PropertyName = "ConnectedGeneratorData")]
        public ConnectedGeneratorData ConnectedGeneratorData
        {
            get => connectedGeneratorData;
            set
            {
                if (Equals(connectedGeneratorData, value))
                {
                    return;
                }

                connectedGeneratorData = value;
                IsChanged = true;
                // ConnectedDataProperties is computed from this field, so both names are raised.
                // This lets bindings on the base-typed property refresh as well.
                NotifyPropertyChanged(PropertyNames.ConnectedDataProperties);
                NotifyPropertyChanged(PropertyNames.ConnectedGeneratorData);
            }
        }

        [JsonIgnore]
        public PowerStatusValue PowerStatus
        {
            get => powerStatus;
            // The setter is protected, so code outside the class changes the status only through
            // ApplyStatusUpdates.
            protected set
            {
                if (powerStatus == value)
                {
                    return;
                }
                powerStatus = value;
                IsChanged = true;
                NotifyPropertyChanged(PropertyNames.PowerStatus);
            }
        }

        #endregion

        public string Id => Guid.ToString();

        /// <summary>
        /// Depends only on the running app's AppConfig.AppSku being ORV or SNO, not on this
        /// generator's own AppSku.
        /// </summary>
        public bool VehicleIsAssociatedWithAppSku => AppConfig.AppSku == AppSku.ORV || AppConfig.AppSku == AppSku.SNO;

        public bool HasDisplay => true;

        public bool IsGeofenceEnabled => false;

        /// <summary>
        /// Recomputed by the extension method on every read; nothing is cached.
        /// </summary>
        public GaugeConfigurationType? GaugeConfigurationType => this.GetGaugeConfigurationType();

        #region Public Methods

        public Generator Clone()
        {
            // Deep copy through serialize-then-deserialize. JsonIgnore members such as PowerStatus
            // and IsConnected are not carried into the clone.
            return JsonConvert.DeserializeObject<Generator>(JsonConvert.SerializeObject(this));
        }

        public void PopulateClone(Generator clone)
        {
        }

        public static Generator Parse(Equipment equipment)
        {
            // Turns any Equipment into a Generator by serializing its runtime type and reading the
            // JSON back as a Generator. Properties Generator lacks are dropped.
            // ConnectedGeneratorData keeps its field-initialized empty instance unless the JSON
            // contains that property.
            return JsonConvert.DeserializeObject<Generator>(JsonConvert.SerializeObject(equipment));
        }

        public void ApplyStatusUpdates(PowerStatusValue powerStatus = PowerStatusValue.Unknown)
        {
            // Calling with no argument resets the status to Unknown. Because the value goes
            // through the setter, an unchanged status raises no event and leaves IsChanged alone.
            PowerStatus = powerStatus;
        }

        #endregion

        #region Property Backings

        /// <summary>
        /// Starts as a non-null empty instance, so ConnectedDataProperties has an object to return
        /// before any data arrives.
        /// </summary>
        private ConnectedGeneratorData connectedGeneratorData = new ConnectedGeneratorData();

        private PowerStatusValue powerStatus;
        private bool isConnected;

        #endregion

        [JsonIgnore]
        public bool IsConnected
        {
            get => isConnected;
            set
            {
                if (isConnected == value)
                {
                    return;
                }

                isConnected = value;
                IsChanged = true;
                NotifyPropertyChanged(PropertyNames.IsConnected);
            }
        }
    }
}
