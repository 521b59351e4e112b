/*
 * Integer 2D point with component-wise addition and subtraction and coordinate-wise equality.
 * Equals(object) rejects null and non-PointI values before reusing ==. The instance Add and
 * Subtract methods delegate to the operators.
 */
namespace DalleVik.Portable.Models.Graphics
{
    public struct PointI
    {
        public PointI(int x, int y)
        {
            X = x;
            Y = y;
        }

        public int X { get; set; }

        public int Y { get; set; }

        #region Operators
        
        public static bool operator ==(PointI point1, PointI point2)
        {
            return (point1.X == point2.X) && (point1.Y == point2.Y);
        }

        public static bool operator !=(PointI point1, PointI point2)
        {
            return (point1.X != point2.X) || (point1.Y != point2.Y);
        }

        public static PointI operator +(PointI pointI1, PointI pointI2)
        {
            return new PointI(pointI1.X + pointI2.X, pointI1.Y + pointI2.Y);
        }

        public static PointI operator -(PointI pointI1, PointI pointI2)
        {
            return new PointI(pointI1.X - pointI2.X, pointI1.Y - pointI2.Y);
        }

        #endregion

        #region Methods

        public override int GetHashCode()
        {
            // Shifts Y into the upper bits and adds X: (1, 2) gives 1 + 131072 = 131073. Distinct
            // points can share a hash, for example (65536, 0) and (0, 1); this is allowed because
            // Equals makes the final decision.
            return X + (Y << 16);
        }

        public override bool Equals(object obj)
        {
            if (obj == null) { return false; }

            if (!(obj is PointI))
                return false;

            // The unboxed copy lets == compare both coordinates.
            var point = (PointI)obj;

            return this == point;
        }
        
        public PointI Add(PointI point)
        {
            return this + point;
        }

        public PointI Subtract(PointI point)
        {
            return this - point;
        }

        #endregion
    }
}
