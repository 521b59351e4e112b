/*
 * One threshold band: a hex colour string, an optional boundary value and its units.
 */
using MongoDB.Bson.Serialization.Attributes;

namespace DalleVik.Portable.Models
{
    public class VehicleHealthRating
    {
        public string Color { get; set; }
        public double? Value { get; set; }
        public string Units { get; set; }
    }
}
