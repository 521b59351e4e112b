/*
 * A mutable double-precision 2D point, also used as a vector. Each arithmetic operation is offered
 * both as an operator and as a named static method with the same formula. Multiplying two points
 * with `*` gives their scalar dot product, while `*` with a double scales the point. ToPoint
 * converts to the integer PointI, and ToString gives a culture-independent text form.
 */
using System;
using System.Globalization;

namespace DalleVik.Portable.Models.Graphics
{
    public partial struct PointD
    {
        public PointD(double coordinateX, double coordinateY)
        {
            X = coordinateX;
            Y = coordinateY;
        }

        public double X { get; set; }

        public double Y { get; set; }

        #region Operators

        public static PointD operator +(PointD pointA, PointD pointB)
        {
            return new PointD(pointA.X + pointB.X, pointA.Y + pointB.Y);
        }

        public static PointD Add(PointD pointA, PointD pointB)
        {
            return new PointD(pointA.X + pointB.X, pointA.Y + pointB.Y);
        }

        public static bool operator ==(PointD pointA, PointD pointB)
        {
            return Equals(pointA, pointB);
        }

        public static bool operator !=(PointD pointA, PointD pointB)
        {
            return !Equals(pointA, pointB);
        }

        /// <summary>
        /// Point-times-point returns a scalar, not a point: (1, 2) * (3, 4) = 1*3 + 2*4 = 11.
        /// </summary>
        public static double operator *(PointD pointA, PointD pointB)
        {
            return (pointA.X * pointB.X) + (pointA.Y * pointB.Y);
        }

        public static double DotProduct(PointD pointA, PointD pointB)
        {
            return (pointA.X * pointB.X) + (pointA.Y * pointB.Y);
        }

        /// <summary>
        /// Scales each coordinate by the same factor: (1, -2) * 3 gives (3, -6).
        /// </summary>
        public static PointD operator *(PointD point, double scale)
        {
            return new PointD(point.X * scale, point.Y * scale);
        }

        public static PointD Multiply(PointD point, double scale)
        {
            return new PointD(point.X * scale, point.Y * scale);
        }

        public static PointD operator -(PointD pointA, PointD pointB)
        {
            return new PointD(pointA.X - pointB.X, pointA.Y - pointB.Y);
        }

        public static PointD Subtract(PointD pointA, PointD pointB)
        {
            return new PointD(pointA.X - pointB.X, pointA.Y - pointB.Y);
        }
        
        public override bool Equals(object obj)
        {
            if (!(obj is PointD))
                return false;

            var point = (PointD)obj;
            return Equals(this, point);
        }

        #endregion

        public override int GetHashCode()
        {
            return (X.GetHashCode() * 7) + (Y.GetHashCode() * 13);
        }

        /// <summary>
        /// Euclidean distance from the origin: (3, 4) gives sqrt(9 + 16) = 5.
        /// </summary>
        public double Length()
        {
            return Math.Sqrt((X * X) + (Y * Y));
        }

        /// <summary>
        /// Rounds the elements to the next integer values.
        /// </summary>
        /// <returns>The integer point.</returns>
        public PointI ToPoint()
        {
            // Rounds half away from zero by adding or subtracting 0.5 and then truncating with the
            // int cast: 2.5 gives 3, -2.5 gives -3, 0.4 gives 0. Zero takes the negative branch,
            // and -0.5 truncates back to 0.
            return new PointI((int)(X > 0 ? X + 0.5 : X - 0.5), (int)(Y > 0 ? Y + 0.5 : Y - 0.5));
        }
        
        public override string ToString()
        {
            // Invariant culture keeps a period as the decimal separator on every locale, so (1.5,
            // 2) always prints as "(1.5, 2)".
            return string.Format(CultureInfo.InvariantCulture, "({0}, {1})", X, Y);
        }
    }
}
