/*
 * Stores one named spec value as two strings. Clone builds a new instance and PopulateClone copies
 * both strings into it, so the clone can be changed without touching the source.
 */
using System;

namespace DalleVik.Portable.Models.VehicleSpecs
{
    public class VehicleSpecAttribute : ICloneable<VehicleSpecAttribute>
    {
        public VehicleSpecAttribute()
        {

        }

        public string Name { get; set; }

        public string Value { get; set; }

        #region Implementation of ICloneable<out VehicleSpecAttribute>

        public VehicleSpecAttribute Clone()
        {
            var clone = new VehicleSpecAttribute();
            PopulateClone(clone);
            return clone;
        }

        public void PopulateClone(VehicleSpecAttribute clone)
        {
            clone.Name = Name;
            clone.Value = Value;
        }

        #endregion
    }
}
