/*
 * Describes a vehicle model through its name, class code, model year and model id strings, plus a
 * collection of attribute groups. It copies itself deeply: Clone creates a new instance and
 * PopulateClone clones each group into it.
 */
using System.Collections.Generic;
using System.Linq;

namespace DalleVik.Portable.Models.VehicleSpecs
{
    public class VehicleSpec : ICloneable<VehicleSpec>
    {
        public VehicleSpec()
        {
            AttributeGroups = new List<VehicleSpecAttributeGroup>();
        }

        public string Name { get; set; }

        public string ClassCode { get; set; }

        public string ModelYear { get; set; }

        public string ModelId { get; set; }

        public IEnumerable<VehicleSpecAttributeGroup> AttributeGroups { get; set; }

        #region Implementation of ICloneable<out VehicleSpec>

        public VehicleSpec Clone()
        {
            var clone = new VehicleSpec();
            PopulateClone(clone);
            return clone;
        }

        /// <summary>
        /// AttributeGroups is rebuilt as a List of clones of each group. If the source collection
        /// is null, the clone gets an empty, non-null sequence instead, so AttributeGroups on the
        /// clone is never null.
        /// </summary>
        public void PopulateClone(VehicleSpec clone)
        {
            clone.Name = Name;
            clone.ClassCode = ClassCode;
            clone.ModelYear = ModelYear;
            clone.ModelId = ModelId;
            clone.AttributeGroups = AttributeGroups
                ?.Select(a => a.Clone())
                ?.ToList()
                ?? Enumerable.Empty<VehicleSpecAttributeGroup>();
        }

        #endregion
    }
}
