/*
 * Holds optional tire pressure readings for up to six wheel positions, with null where none was
 * read; Clone makes a new instance and fills it through PopulateClone.
 */
using System;

namespace DalleVik.Portable.Models
{
    public class TirePressures : ICloneable<TirePressures>
    {
        public double? Front { get; set; }
        public double? FrontLeft { get; set; }
        public double? FrontRight { get; set; }
        public double? Rear { get; set; }
        public double? RearLeft { get; set; }
        public double? RearRight { get; set; }
        public TirePressures Clone()
        {
            var clone = new TirePressures();
            PopulateClone(clone);
            return clone;
        }

        /// <summary>
        /// Copies all six values, nulls included; as nullable doubles they share nothing with the
        /// source afterwards.
        /// </summary>
        public void PopulateClone(TirePressures clone)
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
