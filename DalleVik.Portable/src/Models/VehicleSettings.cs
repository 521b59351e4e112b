/*
 * Per-VIN ride preferences. Both tracking flags default to true on a new instance, and Clone
 * copies all three properties through PopulateClone onto a fresh object.
 */
namespace DalleVik.Portable.Models
{
    public class VehicleSettings : ICloneable<VehicleSettings>
    {
        public string Vin { get; set; }

        public bool AutomaticRideTracking { get; set; }=true;

        public bool ShowCurrentRideOnMap { get; set; }=true;

        public VehicleSettings Clone()
        {
            var clone = new VehicleSettings();
            PopulateClone(clone);
            return clone;
        }

        public void PopulateClone(VehicleSettings clone)
        {
            clone.Vin = Vin;
            clone.AutomaticRideTracking = AutomaticRideTracking;
            clone.ShowCurrentRideOnMap = ShowCurrentRideOnMap;
        }
    }
}
