/*
 * Groups vehicle spec attributes under a header and makes copies of the group in which each
 * attribute is copied through its own Clone call. Clone builds a new group and hands it to
 * PopulateClone, which can also fill an existing instance by overwriting both of its properties.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace DalleVik.Portable.Models.VehicleSpecs
{
    public class VehicleSpecAttributeGroup : ICloneable<VehicleSpecAttributeGroup>
    {
        public VehicleSpecAttributeGroup()
        {
            // Starts non-null, so callers can enumerate a fresh group without a null check.
            Attributes = new List<VehicleSpecAttribute>();
        }

        public string Header { get; set; }
        public IEnumerable<VehicleSpecAttribute> Attributes { get; set; }

        public VehicleSpecAttributeGroup Clone()
        {
            var clone = new VehicleSpecAttributeGroup();

            this.PopulateClone(clone);

            return clone;
        }

        public void PopulateClone(VehicleSpecAttributeGroup clone)
        {
            clone.Header = this.Header;
            // ToList makes the copies right away instead of cloning again on each enumeration, and
            // a null Attributes becomes an empty sequence, so the clone's Attributes is never
            // null.
            clone.Attributes = this.Attributes?.Select(a => a.Clone())?.ToList() ?? Enumerable.Empty<VehicleSpecAttribute>();
        }
    }
}
