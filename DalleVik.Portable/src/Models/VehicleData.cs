/*
 * Snapshot of vehicle telemetry: distances, levels, hours, tire data, a timestamp, location and
 * address. CompareTo orders snapshots by Timestamp. Clone copies a snapshot through PopulateClone,
 * cloning the nested tire, location and address objects rather than sharing them.
 */
using Newtonsoft.Json;
using DalleVik.Portable.Models.Units;
using System;

namespace DalleVik.Portable.Models
{
    public class VehicleData : IComparable, ICloneable<VehicleData>
    {
        public Distance? Odometer { get; set; }
        public double? BatteryVoltage { get; set; }
        public double? FuelLevel { get; set; }
        public Distance? FuelRange { get; set; }
        public double? Hours { get; set; }
        public Distance? DistanceUntilOilChange { get; set; }
        public Distance? MaximumOilLife { get; set; }
        public TirePressures TirePressures { get; set; }
        public TirePressureLowIndicators TirePressureLowIndicators { get; set; }
        public DateTime? Timestamp { get; set; }
        /// <summary>
        /// DistanceToNextService and LocationHistory are skipped by Newtonsoft.Json serialization.
        /// </summary>
        [JsonIgnore]
        public Distance? DistanceToNextService { get; set; }
        public Position Location { get; set; }
        [JsonIgnore]
        public Position[] LocationHistory { get; set; }
        public Address Address { get; set; }

        public int CompareTo(object obj)
        {
            // A null argument sorts before this instance.
            if (obj == null)
            {
                return 1;
            }

            VehicleData otherVehicleData = obj as VehicleData;

            // Nullable.Compare puts a missing Timestamp before any present one and treats two
            // missing ones as equal, so a sort runs oldest first with undated snapshots leading.
            return Nullable.Compare(Timestamp, otherVehicleData.Timestamp);
        }

        public VehicleData Clone()
        {
            var clone = new VehicleData();

            PopulateClone(clone);

            return clone;
        }

        public void PopulateClone(VehicleData clone)
        {
            clone.Odometer = Odometer;
            clone.BatteryVoltage = BatteryVoltage;
            clone.FuelLevel = FuelLevel;
            clone.FuelRange = FuelRange;
            clone.Hours = Hours;
            clone.DistanceUntilOilChange = DistanceUntilOilChange;
            clone.MaximumOilLife = MaximumOilLife;
            clone.TirePressures = TirePressures?.Clone();
            clone.TirePressureLowIndicators = TirePressureLowIndicators?.Clone();
            clone.Timestamp = Timestamp;
            clone.DistanceToNextService = DistanceToNextService;
            // Location is written only when the source has one, so populating an existing object
            // keeps its old Location when this one is null; LocationHistory is never copied.
            if (Location != null)
            {
                clone.Location = new Position(Location);
            }
            clone.Address = Address?.Clone();
        }
    }
}
