/*
 * Models one item of equipment as a change-tracked object that sends change notifications and
 * round-trips through Newtonsoft JSON. Each setter returns early on an equal value. Otherwise it
 * stores the value, sets IsChanged and raises PropertyChanged for itself and for every computed
 * property that reads it. Many descriptive values, such as model, year, product and engine
 * details, links and the BLE identifier, are entries in the Properties dictionary rather than
 * fields. Telemetry enters through ApplyNewTelemetryValues into ConnectedDataProperties, which
 * then yields a new GaugeConfiguration. Six typed Serialized*GaugeConfiguration views let that one
 * value be written to JSON and read back, and Clone copies the object along the same JSON path.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DalleVik.Portable.BluetoothLE;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models.Gauge;
using Splat;

namespace DalleVik.Portable.Models
{
    public class Equipment : ModelBase, ICloneable<Equipment>, IGarageable, IBluetoothLEEnabled, Synchronizer2.ISynchronizable
    {
        AppSku appSku;
        public AppSku AppSku
        {
            get
            {
                return appSku;
            }
            set
            {
                // Equal values return early, so IsChanged stays as it was and no notification
                // fires; the setters below follow the same pattern.
                if (this.appSku == value)
                    return;

                this.appSku = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(Equipment.AppSku));
            }
        }

        /// <summary>
        /// Plain auto-property: unlike the other stored values, assigning it neither sets IsChanged
        /// nor raises PropertyChanged.
        /// </summary>
        public string ClientGuidKey { get; set; }

        string riderId;
        public string RiderId
        {
            get { return riderId; }
            set
            {
                // Ordinal comparison, so "abc" and "ABC" count as different and a change of letter
                // case alone marks the object changed.
                if (string.Equals(this.riderId, value, StringComparison.Ordinal))
                    return;

                this.riderId = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(Equipment.RiderId));
            }
        }

        string description;
        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                if (string.Equals(this.description, value, StringComparison.Ordinal))
                    return;

                this.description = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(Equipment.Description));
            }
        }

        string categoryId;
        public string CategoryId
        {
            get { return categoryId; }
            set
            {
                if (string.Equals(this.categoryId, value, StringComparison.Ordinal))
                    return;

                this.categoryId = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(Equipment.CategoryId));
            }
        }

        string category;
        public string Category
        {
            get
            {
                return category;
            }
            set
            {
                if (string.Equals(this.category, value, StringComparison.Ordinal))
                    return;

                this.category = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(Equipment.Category));
            }
        }

        string makeId;
        public string MakeId
        {
            get { return makeId; }
            set
            {
                if (string.Equals(this.makeId, value, StringComparison.Ordinal))
                    return;

                this.makeId = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(Equipment.MakeId));
            }
        }

        string make;
        public string Make
        {
            get
            {
                return make;
            }
            set
            {
                if (string.Equals(this.make, value, StringComparison.Ordinal))
                    return;

                this.make = value;
                IsChanged = true;
                // Make is part of YearMakeModelCombined, so listeners of the combined text are
                // told before the Make notification itself.
                RaisePropertyChanged(nameof(Equipment.YearMakeModelCombined));
                RaisePropertyChanged(nameof(Equipment.Make));
            }
        }

        string serialNumber;
        public string SerialNumber
        {
            get
            {
                return serialNumber;
            }
            set
            {
                if (string.Equals(this.serialNumber, value, StringComparison.Ordinal))
                    return;

                this.serialNumber = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(Equipment.SerialNumber));
            }
        }

        bool isPolarisMake;
        public bool IsPolarisMake
        {
            get { return isPolarisMake; }
            set
            {
                if (this.isPolarisMake == value)
                    return;

                this.isPolarisMake = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(Equipment.IsPolarisMake));
            }
        }

        DateTime modificationDate;
        public DateTime ModificationDate
        {
            get { return modificationDate; }
            set
            {
                // DateTime.Equals compares ticks only, so a new value with the same ticks but a
                // different DateTimeKind is treated as no change.
                if (DateTime.Equals(this.modificationDate, value))
                    return;

                this.modificationDate = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(Equipment.ModificationDate));
            }
        }

        /// <summary>
        /// Starts as an empty list, so PrimaryImageUrl yields null instead of failing before any
        /// images are assigned.
        /// </summary>
        IEnumerable<ImageWithMetaData> stockImages = new List<ImageWithMetaData>();
        public IEnumerable<ImageWithMetaData> StockImages
        {
            get
            {
                return stockImages;
            }
            set
            {
                // object.Equals here; when the value is a List this is a reference check, so a new
                // list with the same items still counts as a change.
                if (Equals(this.StockImages, value))
                    return;

                this.stockImages = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(Equipment.PrimaryImageUrl));
                RaisePropertyChanged(nameof(Equipment.StockImages));
            }
        }

        /// <summary>
        /// Backing store for many computed properties below; it is serialized as a whole, so values
        /// kept here survive Clone even where their wrapping property is JsonIgnore.
        /// </summary>
        Dictionary<string, object> properties = new Dictionary<string, object>();
        public Dictionary<string, object> Properties
        {
            get
            {
                return properties;
            }
            set
            {
                if (Equals(this.Properties, value))
                    return;

                this.properties = value;
                IsChanged = true;
                // Every property that reads an entry of the dictionary is notified, because
                // swapping in another dictionary can change all of them at once; in-place edits
                // through the single setters notify only their own dependents.
                RaisePropertyChanged(nameof(Equipment.ModelYear));
                RaisePropertyChanged(nameof(Equipment.YearMakeModelCombined));
                RaisePropertyChanged(nameof(Equipment.Model));
                RaisePropertyChanged(nameof(Equipment.ModelHealthSetIdentifier));
                RaisePropertyChanged(nameof(Equipment.PartBookNumber));
                RaisePropertyChanged(nameof(Equipment.IsBluetoothConnected));
                RaisePropertyChanged(nameof(Equipment.BusinessUnit));
                RaisePropertyChanged(nameof(Equipment.ProductFamily));
                RaisePropertyChanged(nameof(Equipment.ProductType));
                RaisePropertyChanged(nameof(Equipment.EngineType));
                RaisePropertyChanged(nameof(Equipment.EngineSize));
                RaisePropertyChanged(nameof(Equipment.MarketingArea));
                RaisePropertyChanged(nameof(Equipment.Frequency));
                RaisePropertyChanged(nameof(Equipment.Version));
                RaisePropertyChanged(nameof(Equipment.OwnersManuals));
                RaisePropertyChanged(nameof(Equipment.AccessoriesLink));
                RaisePropertyChanged(nameof(Equipment.SupportLink));
                RaisePropertyChanged(nameof(Equipment.BleDeviceIdentifier));
                RaisePropertyChanged(nameof(Equipment.Properties));
            }
        }

        /// <summary>
        /// Reference comparison decides whether an assigned dictionary counts as a change; a new
        /// dictionary with the same entries still sets IsChanged.
        /// </summary>
        IDictionary<string, JToken> extensionData;
        public IDictionary<string, JToken> ExtensionData
        {
            get
            {
                return extensionData;
            }
            set
            {
                if (Equals(this.ExtensionData, value))
                    return;

                this.extensionData = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(Equipment.ExtensionData));
            }
        }

        public virtual int? ModelYear
        {
            get
            {
                // Without a dictionary there is no year.
                if (Properties == null)
                    return null;

                // The stored value may be a number or text: ToString followed by int.Parse turns
                // both 2021 and "2021" into 2021. If the lookup yields null or empty text the
                // result is null, while non-numeric text such as "2021a" makes int.Parse throw a
                // FormatException.
                var modelYear = Properties?.GetPropertyValue<object>("modelYear")?.ToString();
                if (!string.IsNullOrEmpty(modelYear))
                    return int.Parse(modelYear);

                return null;
            }
        }

        /// <summary>
        /// JsonIgnore: the model is not written as its own member but travels inside Properties
        /// under "model".
        /// </summary>
        [JsonIgnore]
        public string Model
        {
            get
            {
                return Properties.GetPropertyValue<string>("model");
            }
            set
            {
                // Compares with the current dictionary entry, so writing the same model text
                // leaves IsChanged untouched.
                if (string.Equals(Model, value, StringComparison.Ordinal))
                    return;

                // Edits the existing dictionary in place rather than replacing it, so only the
                // dependents named next are notified, including ModelHealthSetIdentifier, whose
                // base getter returns Model.
                Properties.SetPropertyValue("model", value);
                IsChanged = true;
                RaisePropertyChanged(nameof(Equipment.YearMakeModelCombined));
                RaisePropertyChanged(nameof(Equipment.ModelHealthSetIdentifier));
                RaisePropertyChanged(nameof(Equipment.Model));
            }
        }

        [JsonIgnore]
        public string YearMakeModelCombined
        {
            get
            {
                var sb = new StringBuilder();

                // A null ModelYear formats as empty text, so the year and its space are skipped:
                // no year, Make "Brand" and Model "X" give "Brand X".
                if (!string.IsNullOrWhiteSpace(ModelYear.ToString()))
                    sb.Append($"{ModelYear} ");

                // Each part adds its own trailing space, so with a year and Make but no Model the
                // result is "2020 Brand " including the final space.
                if (!string.IsNullOrWhiteSpace(this.Make))
                    sb.Append(this.Make + " ");

                if (!string.IsNullOrWhiteSpace(this.Model))
                {
                    // When Model holds a comma, only the text before the first comma is shown;
                    // Model itself is left as stored. For example, year 2020, Make "Brand" and
                    // Model "Trail 570, EPS" return "2020 Brand Trail 570".
                    var model = this.Model;
                    if (!(model.IndexOf(',') == -1))
                        model = model.Split(',')[0];

                    sb.Append(model);
                }

                return sb.ToString();
            }
        }

        [JsonIgnore]
        public string PlaceholderSilhouette
        {
            get
            {
                // Uses the app-wide AppConfig.AppSku rather than this object's AppSku, so every
                // equipment in one app gets the same name: the SKU's string form between "Ghost"
                // and ".png".
                return $"Ghost{AppConfig.AppSku}.png";
            }
        }

        [JsonIgnore]
        public string PartBookNumber
        {
            get
            {
                return Properties.GetPropertyValue<string>("partBookNumber");
            }
        }

        [JsonIgnore]
        public bool IsBluetoothConnected
        {
            get
            {
                return Properties.GetPropertyValue<bool>("isBluetoothConnected");
            }
        }

        [JsonIgnore]
        public string BusinessUnit
        {
            get
            {
                return Properties.GetPropertyValue<string>("businessUnit");
            }
        }

        [JsonIgnore]
        public string ProductFamily
        {
            get
            {
                return Properties.GetPropertyValue<string>("productFamily");
            }
            set
            {
                if (string.Equals(ProductFamily, value, StringComparison.Ordinal))
                    return;

                // Like the other read-write wrappers here, the value is written into Properties,
                // so it is serialized with the dictionary despite JsonIgnore on this property.
                Properties.SetPropertyValue("productFamily", value);
                IsChanged = true;
                RaisePropertyChanged(nameof(Equipment.ProductFamily));
            }
        }

        [JsonIgnore]
        public string ProductType
        {
            get
            {
                return Properties.GetPropertyValue<string>("productType");
            }
            set
            {
                if (string.Equals(ProductType, value, StringComparison.Ordinal))
                    return;

                Properties.SetPropertyValue("productType", value);
                IsChanged = true;
                RaisePropertyChanged(nameof(Equipment.ProductType));
            }
        }

        [JsonIgnore]
        public string EngineType
        {
            get
            {
                return Properties.GetPropertyValue<string>("engineType");
            }
            set
            {
                if (string.Equals(EngineType, value, StringComparison.Ordinal))
                    return;

                Properties.SetPropertyValue("engineType", value);
                IsChanged = true;
                RaisePropertyChanged(nameof(Equipment.EngineType));
            }
        }

        [JsonIgnore]
        public string EngineSize
        {
            get
            {
                return Properties.GetPropertyValue<string>("engineSize");
            }
            set
            {
                if (string.Equals(EngineSize, value, StringComparison.Ordinal))
                    return;

                Properties.SetPropertyValue("engineSize", value);
                IsChanged = true;
                RaisePropertyChanged(nameof(Equipment.EngineSize));
            }
        }

        [JsonIgnore]
        public string MarketingArea
        {
            get
            {
                return Properties.GetPropertyValue<string>("marketingArea");
            }
        }

        [JsonIgnore]
        public string Frequency
        {
            get
            {
                return Properties.GetPropertyValue<string>("frequency");
            }
            set
            {
                if (string.Equals(Frequency, value, StringComparison.Ordinal))
                    return;

                Properties.SetPropertyValue("frequency", value);
                IsChanged = true;
                RaisePropertyChanged(nameof(Equipment.Frequency));
            }
        }

        [JsonIgnore]
        public string Version
        {
            get
            {
                return Properties.GetPropertyValue<string>("version");
            }
        }

        [JsonIgnore]
        public List<VehicleResource> OwnersManuals
        {
            get
            {
                var manuals = new List<VehicleResource>();

                // Expects "ownersManuals" as a JSON object whose keys are titles and whose values
                // are the links.
                var ownersManualsJObject = Properties.GetPropertyValue<JObject>("ownersManuals");

                if (ownersManualsJObject != null)
                {
                    // Builds a fresh list on every read, so changes to the returned list are not
                    // kept; {"Guide": "guide.pdf"} yields one resource titled "Guide" with Url
                    // "guide.pdf", and a missing entry gives an empty list.
                    foreach (var keyValuePair in ownersManualsJObject)
                    {
                        manuals.Add(new VehicleResource { Title = keyValuePair.Key, Url = keyValuePair.Value?.ToString() });
                    }
                }
                return manuals;
            }
        }

        [JsonIgnore]
        public string AccessoriesLink
        {
            get
            {
                return Properties.GetPropertyValue<string>("accessoriesLink");
            }
        }

        [JsonIgnore]
        public string SupportLink
        {
            get
            {
                return Properties.GetPropertyValue<string>("supportLink");
            }
        }

        public bool? IsConnectedEligible
        {
            get
            {
                // Always false and not virtual; since it has no setter, a value read back from
                // JSON is not applied.
                return false;
            }
        }

        [JsonIgnore]
        public bool? IsConnectedEquipment
        {
            get
            {
                // Always false for this class.
                return false;
            }
        }

        string modelId;
        public string ModelId
        {
            get
            {
                return modelId;
            }
            set
            {
                if (string.Equals(this.modelId, value, StringComparison.Ordinal))
                    return;

                this.modelId = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(Equipment.ModelId));
            }
        }
        public virtual string ModelHealthSetIdentifier
        {
            get
            {
                // The base identifier is the model text; virtual, so derived types may return
                // something else.
                return Model;
            }
        }

        /// <summary>
        /// Starts true and is JsonIgnore, so Clone returns a copy with true even when the source
        /// holds false.
        /// </summary>
        bool vehicleIsAssociatedWithAppSku = true;
        [JsonIgnore]
        public bool VehicleIsAssociatedWithAppSku
        {
            get { return vehicleIsAssociatedWithAppSku; }
            set
            {
                if (this.vehicleIsAssociatedWithAppSku == value)
                    return;

                this.vehicleIsAssociatedWithAppSku = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(Equipment.VehicleIsAssociatedWithAppSku));
            }
        }

        VehicleClassCode? classCode;
        [JsonIgnore]
        public VehicleClassCode? ClassCode
        {
            get
            {
                return classCode;
            }
            set
            {
                // Nullable.Equals treats two nulls as equal and null versus a value as different.
                if (Nullable.Equals(ClassCode, value))
                    return;

                this.classCode = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(Equipment.ClassCode));
            }
        }

        /// <summary>
        /// Starts true and is JsonIgnore, so a cloned copy always starts with true.
        /// </summary>
        bool hasDisplay = true;
        [JsonIgnore]
        public bool HasDisplay
        {
            get
            {
                return hasDisplay;
            }
            set
            {
                if (this.hasDisplay == value)
                    return;

                hasDisplay = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(Equipment.HasDisplay));
            }
        }

        [JsonIgnore]
        public string PrimaryImageUrl
        {
            get
            {
                // Null when StockImages is null or empty; otherwise the first image's Url, so the
                // order of the images decides which one is primary.
                return StockImages?.FirstOrDefault()?.Url;
            }
        }

        /// <summary>
        /// JsonIgnore, so a clone starts with false.
        /// </summary>
        bool isGeofenceEnabled;
        [JsonIgnore]
        public bool IsGeofenceEnabled
        {
            get
            {
                return isGeofenceEnabled;
            }
            set
            {
                if (this.isGeofenceEnabled == value)
                    return;

                this.isGeofenceEnabled = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(Equipment.IsGeofenceEnabled));
            }
        }

        IConnectedData connectedDataProperties;
        /// <summary>
        /// Target of telemetry updates; ApplyNewTelemetryValues and ClearTelemetryValues do nothing
        /// while it is null.
        /// </summary>
        [JsonProperty("ConnectedDataProperties")]
        public virtual IConnectedData ConnectedDataProperties
        {
            get
            {
                return connectedDataProperties;
            }
            set
            {
                if (Equals(this.connectedDataProperties, value))
                    return;

                this.connectedDataProperties = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(Equipment.ConnectedDataProperties));
            }
        }

        /// <summary>
        /// JsonIgnore, so a clone starts with a new empty collection instead of copying these
        /// records.
        /// </summary>
        ObservableCollection<MaintenanceServiceRecord> maintenanceRecords = new ObservableCollection<MaintenanceServiceRecord>();
        [JsonIgnore]
        public ObservableCollection<MaintenanceServiceRecord> MaintenanceRecords
        {
            get
            {
                return maintenanceRecords;
            }
            set
            {
                if (Equals(this.MaintenanceRecords, value))
                    return;

                this.maintenanceRecords = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(Equipment.MaintenanceRecords));
            }
        }

        GaugeConfigurationType? gaugeConfigurationType;
        [JsonProperty("GaugeConfigurationType")]
        public GaugeConfigurationType? GaugeConfigurationType
        {
            get
            {
                return this.gaugeConfigurationType;
            }
            set
            {
                // Stored separately from GaugeConfiguration; assigning one does not change the
                // other.
                if (Nullable.Equals(this.GaugeConfigurationType, value))
                    return;

                this.gaugeConfigurationType = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(Equipment.GaugeConfigurationType));
            }
        }

        GaugeConfiguration gaugeConfiguration;
        public GaugeConfiguration GaugeConfiguration
        {
            get
            {
                return gaugeConfiguration;
            }
            // Protected setter: by default Newtonsoft does not assign through a non-public setter,
            // so on deserialization this value comes back through the
            // Serialized*GaugeConfiguration setters instead.
            protected set
            {
                if (Equals(this.gaugeConfiguration, value))
                    return;

                this.gaugeConfiguration = value;
                IsChanged = true;

                // Each Serialized* getter casts this value, so all six are notified whenever it
                // changes.
                RaisePropertyChanged(nameof(Equipment.SerializedEvGaugeConfiguration));
                RaisePropertyChanged(nameof(Equipment.SerializedGeneratorGaugeConfiguration));
                RaisePropertyChanged(nameof(Equipment.SerializedMotorcycleGaugeConfiguration));
                RaisePropertyChanged(nameof(Equipment.SerializedOrvGaugeConfiguration));
                RaisePropertyChanged(nameof(Equipment.SerializedSlingshotGaugeConfiguration));
                RaisePropertyChanged(nameof(Equipment.SerializedSnoGaugeConfiguration));
                RaisePropertyChanged(nameof(Equipment.GaugeConfiguration));
            }
        }

        FCSModelPlatform fcsModelPlatform = default;
        [MobileOnly]
        public FCSModelPlatform FCSModelPlatform
        {
            get
            {
                return fcsModelPlatform;
            }
            set
            {
                if (Equals(this.FCSModelPlatform, value))
                    return;

                this.fcsModelPlatform = value;
                IsChanged = true;

                RaisePropertyChanged(nameof(Equipment.FCSModelPlatform));
            }
        }

        /// <summary>
        /// Kept inside Properties, so it survives a round trip with that dictionary.
        /// </summary>
        [JsonPropertyAttribute("bleDeviceIdentifier")]
        public virtual string BleDeviceIdentifier
        {
            get
            {
                // The JSON name matches the dictionary key, so the value is written both as its
                // own member and inside Properties; replacing Properties replaces it, which is why
                // the Properties setter notifies this name.
                return Properties.GetPropertyValue<string>("bleDeviceIdentifier");
            }
            set
            {
                Properties.SetPropertyValue("bleDeviceIdentifier", value);
            }
        }

        string bleDeviceName;
        [JsonProperty("BleDeviceName")]
        public virtual string BleDeviceName
        {
            get { return this.bleDeviceName; }
            set
            {
                if (string.Equals(this.bleDeviceName, value, StringComparison.Ordinal))
                    return;

                this.bleDeviceName = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(Equipment.BleDeviceName));
            }
        }

        string advertisedBleDeviceName;
        [JsonProperty("AdvertisedBleDeviceName")]
        public virtual string AdvertisedBleDeviceName
        {
            get { return this.advertisedBleDeviceName; }
            set
            {
                if (string.Equals(this.advertisedBleDeviceName, value, StringComparison.Ordinal))
                    return;

                this.advertisedBleDeviceName = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(Equipment.AdvertisedBleDeviceName));
            }
        }

        string advertisedBleDeviceDescription;
        [JsonProperty("AdvertisedBleDeviceDescription")]
        public virtual string AdvertisedBleDeviceDescription
        {
            get { return this.advertisedBleDeviceDescription; }
            set
            {
                if (string.Equals(this.advertisedBleDeviceDescription, value, StringComparison.Ordinal))
                    return;

                this.advertisedBleDeviceDescription = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(Equipment.AdvertisedBleDeviceDescription));
            }
        }

        public Equipment Clone()
        {
            // Copies through a JSON round trip, so only members that are serialized and can be
            // written back are carried over. JsonIgnore fields such as MaintenanceRecords,
            // HasDisplay, VehicleIsAssociatedWithAppSku, ClassCode and IsGeofenceEnabled return to
            // their initial values. Values held in Properties come back with the dictionary, and
            // the gauge returns through its typed Serialized* member.
            var clone = JsonConvert.DeserializeObject<Equipment>(JsonConvert.SerializeObject(this));

            return clone;
        }

        /// <summary>
        /// Empty hook for derived types; it does nothing in this class.
        /// </summary>
        public virtual void PopulateClone(Equipment clone) { }

        public void ApplyNewTelemetryValues(IConnectedTelemetry connectedTelemetry)
        {
            // Both inputs are needed; with either one null the call changes nothing and the gauge
            // stays as it was.
            if (this.ConnectedDataProperties == null || connectedTelemetry == null)
                return;

            ConnectedDataProperties.ApplyConnectedTelemetryValues(connectedTelemetry);

            // Order matters: the telemetry is applied first so GetGaugeConfiguration sees the
            // updated values; the assignment then notifies all six typed gauge views.
            GaugeConfiguration = this.GetGaugeConfiguration();
        }

        public void ClearTelemetryValues()
        {
            // Without connected data, the gauge is left as it is.
            if (this.ConnectedDataProperties == null)
                return;

            // Passing null to the same apply method is the clearing path. The gauge is then
            // dropped, so every Serialized* getter returns null.
            ConnectedDataProperties.ApplyConnectedTelemetryValues(null);

            GaugeConfiguration = null;
        }

        public bool ShouldPollForLocation
        {
            get
            {
                // Always false; having no setter, it is written to JSON but never read back.
                return false;
            }
        }

        public IConnectedLocation GetLastRecordedLocationIfExists()
        {
            if (ConnectedDataProperties != null)
            {
                // The as cast yields null both when no location is recorded and when the stored
                // location is not an IConnectedLocation.
                return ConnectedDataProperties.LastRecordedLocation as IConnectedLocation;
            }
            return null;
        }

        public EvGaugeConfiguration SerializedEvGaugeConfiguration
        {
            get
            {
                // One of six typed views over GaugeConfiguration. The getter is null unless the
                // gauge has exactly this type, so JSON carries the gauge only under the member
                // that matches its type.
                return GaugeConfiguration as EvGaugeConfiguration;
            }
            set
            {
                if (Equals(SerializedEvGaugeConfiguration, value))
                    return;

                // Null never clears the gauge. For JSON with an Orv object and Ev null, the Orv
                // setter assigns the gauge, then the Ev setter compares null with null and exits.
                // The gauge therefore survives whichever order the six members arrive in.
                if (value != null)
                    GaugeConfiguration = value;

                IsChanged = true;
                RaisePropertyChanged(nameof(Equipment.SerializedEvGaugeConfiguration));
            }
        }

        public GeneratorGaugeConfiguration SerializedGeneratorGaugeConfiguration
        {
            get
            {
                return GaugeConfiguration as GeneratorGaugeConfiguration;
            }
            set
            {
                if (Equals(SerializedGeneratorGaugeConfiguration, value))
                    return;

                // Same rule as the Ev view: a non-null GeneratorGaugeConfiguration replaces
                // whatever gauge was held before, of any type.
                if (value != null)
                    GaugeConfiguration = value;

                IsChanged = true;
                RaisePropertyChanged(nameof(Equipment.SerializedGeneratorGaugeConfiguration));
            }
        }

        public MotorcycleGaugeConfiguration SerializedMotorcycleGaugeConfiguration
        {
            get
            {
                return GaugeConfiguration as MotorcycleGaugeConfiguration;
            }
            set
            {
                if (Equals(SerializedMotorcycleGaugeConfiguration, value))
                    return;

                if (value != null)
                    GaugeConfiguration = value;

                IsChanged = true;
                RaisePropertyChanged(nameof(Equipment.SerializedMotorcycleGaugeConfiguration));
            }
        }

        public OrvGaugeConfiguration SerializedOrvGaugeConfiguration
        {
            get
            {
                return GaugeConfiguration as OrvGaugeConfiguration;
            }
            set
            {
                if (Equals(SerializedOrvGaugeConfiguration, value))
                    return;

                // Assigning here goes through the protected GaugeConfiguration setter, which sets
                // IsChanged and raises all six view notifications before this view notifies again.
                if (value != null)
                    GaugeConfiguration = value;

                IsChanged = true;
                RaisePropertyChanged(nameof(Equipment.SerializedOrvGaugeConfiguration));
            }
        }

        public SlingshotGaugeConfiguration SerializedSlingshotGaugeConfiguration
        {
            get
            {
                return GaugeConfiguration as SlingshotGaugeConfiguration;
            }
            set
            {
                if (Equals(SerializedSlingshotGaugeConfiguration, value))
                    return;

                if (value != null)
                    GaugeConfiguration = value;

                IsChanged = true;
                RaisePropertyChanged(nameof(Equipment.SerializedSlingshotGaugeConfiguration));
            }
        }

        public SnoGaugeConfiguration SerializedSnoGaugeConfiguration
        {
            get
            {
                return GaugeConfiguration as SnoGaugeConfiguration;
            }
            set
            {
                if (Equals(SerializedSnoGaugeConfiguration, value))
                    return;

                // Assigning a non-null value replaces a gauge of any other type, after which the
                // other five views read null.
                if (value != null)
                    GaugeConfiguration = value;

                IsChanged = true;
                RaisePropertyChanged(nameof(Equipment.SerializedSnoGaugeConfiguration));
            }
        }
    }
}
