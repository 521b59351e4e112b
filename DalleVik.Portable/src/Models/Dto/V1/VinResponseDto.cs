/*
 * Receives a vehicle lookup result from JSON. Each property is bound by Newtonsoft.Json to an
 * explicit camelCase key through JsonProperty, except Warranty, which keeps its member name. Every
 * value from the lookup is held as a string, so nothing is parsed or checked while deserializing,
 * and fields missing from the JSON stay null. The nested warranty object is filled through
 * WarrantyResponseDto's own mappings, and StockImages holds a sequence of ImageWithMetaData.
 */
using System.Diagnostics;
using Newtonsoft.Json;
using DalleVik.Portable.Extensions;

namespace DalleVik.Portable.Models.Dto.V1
{
    public class VinResponseDto
    {
        #region Private Variables

        /// <summary>
        /// All backing fields are strings, so values that look numeric, such as the model year,
        /// weight or displacement, stay as received text and any parsing is up to the caller.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _model;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _modelYear;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _modelDescription;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _saleClassCode;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _vehicleNote;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _vehicleClassCode;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _vehicleId;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _manufacturerName;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _vehicleWeight;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _modelGroup;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _modelClass;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _seriesCode;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _vehicleDescription;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _engineDescription;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _engineSerialNumber;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _displacementMeasure;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private WarrantyResponseDto _warranty;
        #endregion

        /// <summary>
        /// Initializes nothing, so every property is null until JSON or a caller sets it.
        /// </summary>
        public VinResponseDto()
        {

        }

        /// <summary>
        /// Each explicit name fixes the JSON key apart from the C# name, so renaming a property
        /// does not change the wire format, but changing the string does.
        /// </summary>
        [JsonProperty("model")]
        public string Model
        {
            get { return _model; }
            set { _model = value; }
        }

        // modelYear - this is the model year of the vehicle.
        [JsonProperty("modelYear")]
        public string ModelYear
        {
            get { return _modelYear; }
            set { _modelYear = value; }
        }

        // modelDescription - this is the model description of the vehicle.
        [JsonProperty("modelDescription")]
        public string ModelDescription
        {
            get { return _modelDescription; }
            set { _modelDescription = value; }
        }

        [JsonProperty("saleClassCode")]
        public string SaleClassCode
        {
            get { return _saleClassCode; }
            set { _saleClassCode = value; }
        }

        [JsonProperty("vehicleNote")]
        public string VehicleNote
        {
            get { return _vehicleNote; }
            set { _vehicleNote = value; }
        }

        [JsonProperty("vehicleClassCode")]
        public string VehicleClassCode
        {
            get { return _vehicleClassCode; }
            set { _vehicleClassCode = value; }
        }

        /// <summary>
        /// A free-form string; nothing here links it to any Guid identifier.
        /// </summary>
        [JsonProperty("vehicleId")]
        public string VehicleId
        {
            get { return _vehicleId; }
            set { _vehicleId = value; }
        }

        [JsonProperty("manufacturerName")]
        public string ManufacturerName
        {
            get { return _manufacturerName; }
            set { _manufacturerName = value; }
        }

        // vehicleWeight - this is vehicle weight of the vehicle.
        [JsonProperty("vehicleWeight")]
        public string VehicleWeight
        {
            get { return _vehicleWeight; }
            set { _vehicleWeight = value; }
        }

        [JsonProperty("modelGroup")]
        public string ModelGroup
        {
            get { return _modelGroup; }
            set { _modelGroup = value; }
        }

        [JsonProperty("modelClass")]
        public string ModelClass
        {
            get { return _modelClass; }
            set { _modelClass = value; }
        }

        [JsonProperty("seriesCode")]
        public string SeriesCode
        {
            get { return _seriesCode; }
            set { _seriesCode = value; }
        }

        [JsonProperty("vehicleDescription")]
        public string VehicleDescription
        {
            get { return _vehicleDescription; }
            set { _vehicleDescription = value; }
        }

        [JsonProperty("engineDescription")]
        public string EngineDescription
        {
            get { return _engineDescription; }
            set { _engineDescription = value; }
        }

        [JsonProperty("engineSerialNumber")]
        public string EngineSerialNumber
        {
            get { return _engineSerialNumber; }
            set { _engineSerialNumber = value; }
        }

        [JsonProperty("displacementMeasure")]
        public string DisplacementMeasure
        {
            get { return _displacementMeasure; }
            set { _displacementMeasure = value; }
        }

        /// <summary>
        /// With no JsonProperty, Newtonsoft writes this under the key "Warranty". On reading, its
        /// default case-insensitive name matching also binds a "warranty" key.
        /// </summary>
        public WarrantyResponseDto Warranty
        {
            get { return _warranty; }
            set { _warranty = value; }
        }

        /// <summary>
        /// Unlike the members above, DisplayType and StockImages are auto-properties with no
        /// explicit field, so no DebuggerBrowsable attribute applies to them.
        /// </summary>
        [JsonProperty("displayType")]
        public string DisplayType { get; set; }

        /// <summary>
        /// Declared as IEnumerable, so callers can only enumerate it. It stays null when the key is
        /// absent, because the constructor does not set it.
        /// </summary>
        [JsonProperty("stockImages")]
        public System.Collections.Generic.IEnumerable<ImageWithMetaData> StockImages { get; set; }
    }
}
