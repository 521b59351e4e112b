namespace DalleVik.Portable.Models.Dto.V2
{
    using System;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    /// <summary>
    /// Vehicle dto.
    /// </summary>
    public class VehicleDto
    {

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DalleVik.Portable.Models.Dto.V2.VehicleDto"/> class.
        /// </summary>
        public VehicleDto()
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VehicleDto"/> class.
        /// </summary>
        /// <param name="vehicle">Vehicle.</param>
        public VehicleDto(Vehicle vehicle)
        {
            // The vehicle must not be null: the first member access throws a
            // NullReferenceException and no property is set. Everything is copied as is except the
            // model year, which changes type.
            this.Id = vehicle.Id;
            this.Created = vehicle.CreationDate;
            this.Deleted = vehicle.DeletionDate;
            this.Updated = vehicle.LastModifiedDate;
            this.Guid = vehicle.Guid;
            this.Name = vehicle.Name;
            this.Color = vehicle.Color;
            this.Vin = vehicle.Vin;
            this.Make = vehicle.Make;
            this.Model = vehicle.Model;
            this.ModelYear = vehicle.ModelYear;
            this.VehicleType = vehicle.VehicleType;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the uuid.
        /// </summary>
        /// <value>
        /// The uuid.
        /// </value>
        [JsonProperty("uuid")]
        public Guid Guid { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the color.
        /// </summary>
        /// <value>
        /// The color.
        /// </value>
        [JsonProperty("color")]
        public string Color { get; set; }

        /// <summary>
        /// Gets or sets the vin.
        /// </summary>
        /// <value>
        /// The vin.
        /// </value>
        [JsonProperty("vin")]
        public string Vin { get; set; }

        /// <summary>
        /// Gets or sets the make.
        /// </summary>
        /// <value>
        /// The make.
        /// </value>
        [JsonProperty("make")]
        public string Make { get; set; }

        /// <summary>
        /// Gets or sets the model.
        /// </summary>
        /// <value>
        /// The model.
        /// </value>
        [JsonProperty("model")]
        public string Model { get; set; }

        /// <summary>
        /// Gets or sets the model year.
        /// </summary>
        /// <value>
        /// The model year.
        /// </value>
        [JsonProperty("modelYear")]
        public int? ModelYear { get; set; }

        /// <summary>
        /// Gets or sets the type of the vehicle.
        /// </summary>
        /// <value>
        /// The type of the vehicle.
        /// </value>
        [JsonProperty("vehicleType")]
        [JsonConverter(typeof(StringEnumConverter))]
        public VehicleType? VehicleType { get; set; }

        /// <summary>
        /// Gets or sets the created.
        /// </summary>
        /// <value>
        /// The created.
        /// </value>
        [JsonProperty("created")]
        public DateTime? Created { get; set; }

        /// <summary>
        /// Gets or sets the updated.
        /// </summary>
        /// <value>
        /// The updated.
        /// </value>
        [JsonProperty("updated")]
        public DateTime? Updated { get; set; }

        /// <summary>
        /// Gets or sets the deleted.
        /// </summary>
        /// <value>
        /// The deleted.
        /// </value>
        [JsonProperty("deleted")]
        public DateTime? Deleted { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents the current <see cref="DalleVik.Portable.Models.Dto.V2.VehicleDto" />.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents the current <see cref="DalleVik.Portable.Models.Dto.V2.VehicleDto" />.
        /// </returns>
        public override string ToString()
        {
            // Uses the attribute JSON names and writes the vehicle type as its enum name, so
            // logged output shows the same field names as the JSON mapping.
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Converts to vehicle.
        /// </summary>
        /// <returns>The to vehicle.</returns>
        public Vehicle ConvertToVehicle()
        {
            // This reverses the Vehicle constructor.
            return new Vehicle
            {
                Id = Id,
                                CreationDate = Created,
                DeletionDate = Deleted,
                LastModifiedDate = Updated,
                Guid = Guid,
                Name = Name,
                Color = Color,
                Vin = Vin,
                Make = Make,
                Model = Model,
                ModelYear = ModelYear,
                VehicleType = VehicleType
            };
        }

        /// <summary>
        /// Converts the year.
        /// </summary>
        /// <returns>The year.</returns>
        /// <param name="year">Year.</param>
        private int? ConvertYear(string year)
        {
            // The default integer style accepts surrounding whitespace and a leading sign. Null,
            // decimals and values outside Int32 range fail without throwing and give null.
            int result;
            var didParse = int.TryParse(year, out result);
            return didParse ? result : (int?)null;
        }

        #endregion

    }
}
