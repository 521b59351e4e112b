/*
 * Records, for each of six wheel positions, whether a low tire pressure flag is set, with null
 * meaning no reading; Clone builds a new instance and PopulateClone copies the flags into it.
 */
using System;

namespace DalleVik.Portable.Models
{
    public class TirePressureLowIndicators : ICloneable<TirePressureLowIndicators>
    {
        public bool? Front { get; set; }
        public bool? FrontLeft { get; set; }
        public bool? FrontRight { get; set; }
        public bool? Rear { get; set; }
        public bool? RearLeft { get; set; }
        public bool? RearRight { get; set; }

        public TirePressureLowIndicators Clone()
        {
            var clone = new TirePressureLowIndicators();
            PopulateClone(clone);
            return clone;
        }

        /// <summary>
        /// Overwrites every flag on the target, nulls included, so it can also refresh an existing
        /// instance.
        /// </summary>
        public void PopulateClone(TirePressureLowIndicators clone)
        {
            clone.Front = Front;
            clone.FrontLeft = FrontLeft;
            clone.FrontRight = FrontRight;
            clone.Rear = Rear;
            clone.RearLeft = RearLeft;
            clone.RearRight = RearRight;
        }
    }
}
