/*
 * Maps a maintenance record to and from a flat JSON shape with camel-case property names. The
 * constructor copies a MaintenanceRecord into nullable fields, ConvertToMaintenanceRecord builds a
 * new record back from them, and ToString serializes the current values. Engine time is carried as
 * whole hours and the odometer as miles, so a round trip keeps only those units.
 */
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using Newtonsoft.Json.Converters;

namespace DalleVik.Portable.Models.Dto.V2
{
    /// <summary>
    /// Represents a maintenance record that has been serialized for consumption by the REST API, following
    /// proper naming conventions used in JSON.
    /// </summary>
    [JsonObject]
    public class MaintenanceRecordDto
    {
        public MaintenanceRecordDto()
        {
        }

        public MaintenanceRecordDto(MaintenanceRecord record)
        {
            Id = record.Guid;
            // If the hours value is fractional, Convert.ToInt32 rounds to the nearest whole hour
            // rather than truncating, and midpoints go to the even number: 12.5 becomes 12 and
            // 13.5 becomes 14.
            Hours = Convert.ToInt32(record.EngineTime.Hours);
            Miles = record.Odometer.Miles;
            MaintenancePerformed = record.RecordTypes;
            Date = record.Date;
            Description = record.Description;
            Location = record.Location;
            VehicleId = record.VehicleId;
            CreationDate = record.CreationDate;
            LastModifiedDate = record.LastModifiedDate;
            DeletionDate = record.DeletionDate;
        }

        [JsonProperty("date")]
        public DateTime? Date { get; set; }
        [JsonProperty("miles")]
        public double? Miles { get; set; }
        [JsonProperty("hours")]
        public int? Hours { get; set; }
        [JsonProperty("maintenancePerformed")]
        public ObservableCollection<MaintenanceRecordType> MaintenancePerformed { get; set; }
        [JsonProperty("description")]
        public string Description { get; set; }
        [JsonProperty("location")]
        public string Location { get; set; }
        [JsonProperty("vehicleId")]
        public Guid? VehicleId { get; set; }
        [JsonProperty("id")]
        public Guid? Id { get; set; }
        [JsonProperty("creationDate")]
        public DateTime? CreationDate { get; set; }
        [JsonProperty("lastModifiedDate")]
        public DateTime? LastModifiedDate { get; set; }
        [JsonProperty("deletionDate")]
        public DateTime? DeletionDate { get; set; }

        /// <summary>
        /// Missing fields fall back instead of throwing. A null Id gives Guid.Empty and a null Date
        /// gives DateTime.MinValue. Null Hours or Miles reach Convert as a null object and become
        /// 0. The MaintenancePerformed collection is handed over by reference, not copied.
        /// </summary>
        public MaintenanceRecord ConvertToMaintenanceRecord()
        {
            return new MaintenanceRecord
            {
                Guid = Id != null ? Id.Value : Guid.Empty,
                EngineTime = Time.InHours(Convert.ToSingle(Hours)),
                Odometer = Distance.InStatuteMiles(Convert.ToDouble(Miles)),
                RecordTypes = MaintenancePerformed,
                Date = Date != null ? Date.Value : DateTime.MinValue,
                Description = Description,
                Location = Location,
                VehicleId = VehicleId,
                CreationDate = CreationDate,
                LastModifiedDate = LastModifiedDate,
                DeletionDate = DeletionDate
            };
        }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
