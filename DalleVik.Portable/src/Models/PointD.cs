/*
 * Represents a two-dimensional point or vector with double coordinates and gives it value
 * arithmetic: addition, subtraction, scaling, dot product and length. Each operation is offered
 * both as an operator and as a named static method, and each returns a new value. ToPoint converts
 * to the integer PointI by rounding, and ToString produces culture-independent text.
 */
namespace DalleVik.Portable.Models
{
    using System;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Runtime.InteropServices;
    using DalleVik.Portable.Models.Graphics;

    [StructLayout(LayoutKind.Sequential)]
    public partial struct PointD
    {
        /// <summary>
        /// The backing fields are hidden from the debugger so that only X and Y show; with
        /// sequential layout, mx comes before my in memory.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double mx;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double my;
        public PointD(double coordinateX, double coordinateY) : this()
        {
            X = coordinateX;
            Y = coordinateY;
        }

        public double X
        {
            get
            {
                return mx;
            }
            set
            {
                mx = value;
            }
        }

        public double Y
        {
            get
            {
                return my;
            }
            set
            {
                my = value;
            }
        }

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
        /// Multiplying two points gives the scalar dot product, not a point; for (1, 2) and (3, 4)
        /// that is 3 + 8 = 11.
        /// </summary>
        public static double operator *(PointD pointA, PointD pointB)
        {
            return pointA.X * pointB.X + pointA.Y * pointB.Y;
        }

        public static double DotProduct(PointD pointA, PointD pointB)
        {
            return pointA.X * pointB.X + pointA.Y * pointB.Y;
        }

        /// <summary>
        /// Scales both coordinates by the same factor, so (1, 2) times 3 gives (3, 6).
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

        #region IEquatable and object methods

        public override bool Equals(object obj)
        {
            if (obj is PointD)
            {
                PointD point = (PointD)obj;
                return Equals(this, point);
            }

            return false;
        }

        [SuppressMessage("Microsoft.Usage", "CA2303")]
        public override int GetHashCode()
        {
            // The weights 7 and 13 make swapped coordinates such as (1, 2) and (2, 1) usually hash
            // differently; the arithmetic wraps on overflow in the default unchecked context.
            return X.GetHashCode() * 7 + Y.GetHashCode() * 13;
        }
        #endregion

        public double Length()
        {
            // Euclidean magnitude from the origin, so (3, 4) has length 5.
            return Math.Sqrt(X * X + Y * Y);
        }

        public Graphics.PointI ToPoint()
        {
            // Adding or subtracting 0.5 before the truncating int cast rounds half away from zero:
            // 2.5 becomes 3, -2.5 becomes -3, and 2.4 becomes 2.9, which truncates to 2; zero
            // takes the X - 0.5 branch and truncates back to 0.
            return new Graphics.PointI((int)(X > 0 ? X + 0.5 : X - 0.5), (int)(Y > 0 ? Y + 0.5 : Y - 0.5));
        }

        public override string ToString()
        {
            // Invariant culture keeps '.' as the decimal separator on every locale, giving for
            // example (1.5, -2).
            return string.Format(CultureInfo.InvariantCulture, "({0}, {1})", this.X, this.Y);
        }
    }
}
