/*
 * Carries a planned ride between the app's PlannedRide and the server's v2 JSON. The constructor
 * copies fields from a model, and ToPlannedRide copies them back into the object that
 * CreatePlannedRide returns, so a subclass can supply a derived PlannedRide and still reuse the
 * field mapping. JSON members with no matching property are kept in ExtensionData and passed to
 * the model, so they survive a round trip.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DalleVik.Portable.Models.V2
{
    /// <summary>A planned ride as the trail server keeps it (v2). A null model gives an empty DTO.</summary>
    public class PlannedRideDto
    {
        public PlannedRideDto()
        {
        }

        public PlannedRideDto(PlannedRide plannedRide)
        {
            // A null ride leaves every property at its default instead of throwing.
            if (plannedRide == null)
            {
                return;
            }

            Id = plannedRide.Guid;
            Name = plannedRide.Name;
            Description = plannedRide.Description;
            RiderId = plannedRide.RiderId;
            AppSku = plannedRide.AppSku;
            RideType = plannedRide.RideType;
            Color = plannedRide.Color;
            FlyByUrl = plannedRide.FlyByUrl;
            DemoContentVersion = plannedRide.DemoContentVersion;
            // FeatureCollection, and ExtensionData below, are the model's own instances rather
            // than copies, so an edit made through either side shows on both.
            FeatureCollection = plannedRide.FeatureCollection;
            // A missing date on the model becomes the default DateTime here, so ToPlannedRide
            // returns a set value where the model had none.
            CreationDate = plannedRide.CreationDate.GetValueOrDefault();
            ModificationDate = plannedRide.LastModifiedDate.GetValueOrDefault();
            DeletionDate = plannedRide.DeletionDate;
            ExtensionData = plannedRide.ExtensionData;
        }

        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("riderId")]
        public string RiderId { get; set; }

        [JsonProperty("appSku")]
        public AppSku AppSku { get; set; }

        [JsonProperty("rideType")]
        public AppSku RideType { get; set; }

        [JsonProperty("color")]
        public EntityColor? Color { get; set; }

        [JsonProperty("flyByUrl")]
        public string FlyByUrl { get; set; }

        [JsonProperty("demoContentVersion")]
        public string DemoContentVersion { get; set; }

        [JsonProperty("featureCollection")]
        public PlannedRideFeatureCollection FeatureCollection { get; set; }

        [JsonProperty("creationDate")]
        public DateTime CreationDate { get; set; }

        [JsonProperty("modificationDate")]
        public DateTime ModificationDate { get; set; }

        [JsonProperty("deletionDate")]
        public DateTime? DeletionDate { get; set; }

        [JsonExtensionData]
        public IDictionary<string, JToken> ExtensionData { get; set; }

        /// <summary>
        /// Virtual, so a subclass can map extra fields after calling this method.
        /// </summary>
        public virtual PlannedRide ToPlannedRide()
        {
            var plannedRide = CreatePlannedRide();
            plannedRide.Guid = Id;
            plannedRide.Name = Name;
            plannedRide.Description = Description;
            plannedRide.RiderId = RiderId;
            plannedRide.AppSku = AppSku;
            plannedRide.RideType = RideType;
            plannedRide.Color = Color;
            plannedRide.FlyByUrl = FlyByUrl;
            plannedRide.DemoContentVersion = DemoContentVersion;
            plannedRide.FeatureCollection = FeatureCollection;
            plannedRide.CreationDate = CreationDate;
            plannedRide.LastModifiedDate = ModificationDate;
            plannedRide.DeletionDate = DeletionDate;
            plannedRide.ExtensionData = ExtensionData;
            return plannedRide;
        }

        /// <summary>
        /// ToPlannedRide calls this first, and the object it returns receives every mapped field.
        /// </summary>
        protected virtual PlannedRide CreatePlannedRide()
        {
            return new PlannedRide();
        }
    }
}
