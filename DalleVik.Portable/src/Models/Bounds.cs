using DalleVik.Portable.Models.Graphics;
using DalleVik.Portable.Models.Units;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;

namespace DalleVik.Portable.Models
{
    #region Types

    // These are in the 'Models' namespace because they are serialized, and so shouldn't include namespace changes.

    /// <summary>
    /// A geographical extent defined in latitude and longitude.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Each geographical extent is represented by four <see cref="double"/> values:
    /// minimal latitude, maximal latitude, minimal longitude and maximal longitude.
    /// </para>
    /// </remarks>
    /// <seealso cref="Tile.Region"/> 
    [DataContract]
    public class Bounds
    {
        #region Public Constructor

        public Bounds()
        {

        }

        /// <summary>
        /// <para>
        /// Creates an instance of the <see cref="Bounds"/> class for the
        /// geographical area defined by two points.</para>
        /// </summary>
        /// <param name="pos1">
        /// First latitude and longitude coordinates.
        /// </param>
        /// <param name="pos2">
        /// Second latitude and longitude coordinates.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="pos1"/> is <see langword="null"/>.</para>
        /// <para>-or-</para>
        /// <para><paramref name="pos2"/> is <see langword="null"/>.</para>
        /// </exception>
        public Bounds(ILatLon pos1, ILatLon pos2)
        {
            // The two points may be any pair of opposite corners. The code below sorts them, so
            // Top >= Bottom and Left <= Right always hold.
            if (pos1 == null)
            {
                throw new ArgumentNullException("pos1");
            }

            if (pos2 == null)
            {
                throw new ArgumentNullException("pos2");
            }

            if (pos1.Latitude > pos2.Latitude)
            {
                Top = pos1.Latitude;
                Bottom = pos2.Latitude;
            }
            else
            {
                Top = pos2.Latitude;
                Bottom = pos1.Latitude;
            }

            // No wrapping across ±180: Left is always the numerically smaller longitude.
            if (pos1.Longitude > pos2.Longitude)
            {
                Left = pos2.Longitude;
                Right = pos1.Longitude;
            }
            else
            {
                Left = pos1.Longitude;
                Right = pos2.Longitude;
            }
        }

        /// <summary>
        /// <para>
        /// Creates an instance of the <see cref="Bounds"/> class that is the
        /// outermost limit of a <see cref="IEnumerable{Bounds}"/>.</para>
        /// </summary>
        /// <param name="bounds">
        ///     <para><see cref="IEnumerable{Bounds}"/> of boundary limits.</para>
        /// </param>
        /// <exception cref="ArgumentNullException"><paramref name="bounds"/>
        /// is <see langword="null"/>.</exception>
        public Bounds(IEnumerable<Bounds> bounds)
        {
            // Union of all boxes. An empty sequence leaves the starting extremes in place: Top =
            // MinValue, Bottom = MaxValue. That gives a negative Height and IsValid is false.
            if (bounds == null)
            {
                throw new ArgumentNullException("bounds");
            }

            // Initialize

            Top = double.MinValue;
            Bottom = double.MaxValue;
            Left = double.MaxValue;
            Right = double.MinValue;

            // Assign extremes

            foreach (Bounds b in bounds)
            {
                // Each edge widens on its own, so the union can cover area that none of the input
                // boxes covers.
                if (Top < b.Top)
                {
                    Top = b.Top;
                }

                if (Bottom > b.Bottom)
                {
                    Bottom = b.Bottom;
                }

                if (Left > b.Left)
                {
                    Left = b.Left;
                }

                if (Right < b.Right)
                {
                    Right = b.Right;
                }
            }
        }

        /// <summary>
        /// <para>
        /// Creates an instance of the <see cref="Bounds"/> class that is the
        /// outermost limit of a <see cref="IEnumerable{ILatLon}"/>.</para>
        /// </summary>
        /// <param name="positions"><para><see cref="IEnumerable{ILatLon}"/>
        /// of boundary limits.</para></param>
        /// <exception cref="ArgumentNullException"><paramref name="positions"/>
        /// is <see langword="null"/>.</exception>
        public Bounds(IEnumerable<ILatLon> positions)
        {
            // Tightest box around the points. An empty sequence leaves the inverted starting
            // extremes, as in the constructor above.
            if (positions == null)
            {
                throw new ArgumentNullException("positions");
            }

            // Initialize

            Top = double.MinValue;
            Bottom = double.MaxValue;
            Left = double.MaxValue;
            Right = double.MinValue;

            // Assign extremes

            foreach (ILatLon l in positions)
            {
                if (Top < l.Latitude)
                {
                    Top = l.Latitude;
                }

                if (Bottom > l.Latitude)
                {
                    Bottom = l.Latitude;
                }

                if (Left > l.Longitude)
                {
                    Left = l.Longitude;
                }

                if (Right < l.Longitude)
                {
                    Right = l.Longitude;
                }
            }
        }

        /// <summary>
        /// <para>
        /// Instantiates a new instance of the <see cref="Bounds"/> class for the outer
        /// <see cref="Distance"/> to align the given <see cref="Bounds"/>.</para>
        /// </summary>
        /// <param name="bounds"><para>Boundary box of the distance
        /// calculation.</para></param>
        /// <param name="padding"><para><see cref="Distance"/> added to the 
        /// <paramref name="bounds"/>.</para></param>
        /// <exception cref="ArgumentNullException"><paramref name="bounds"/>
        /// is <see langword="null"/>.</exception>
        public Bounds(Bounds bounds, Distance padding)
        {
            if (bounds == null)
            {
                throw new ArgumentNullException("bounds");
            }

            // The corners move diagonally, so the padding is scaled by √2 to give each axis the
            // full padding. Example: 100 m becomes 141.42 m along the diagonal, which is about 100
            // m north and 100 m west.
            Distance scaledPadding = Distance.InMeters(padding.Meters * 1.41421356f);

            // A bearing of -45 moves the top-left corner north-west, and 135 moves the
            // bottom-right corner south-east.
            ILatLon topLeft = bounds.TopLeft.Destination(scaledPadding, -45.0);
            ILatLon bottomRight = bounds.BottomRight.Destination(scaledPadding, 135.0);

            Top = topLeft.Latitude;
            Bottom = bottomRight.Latitude;
            Left = topLeft.Longitude;
            Right = bottomRight.Longitude;
        }

        /// <summary>
        /// Creates an instance of the <see cref="Bounds"/> class.
        /// </summary>
        /// <param name="top">Top value for <see cref="Bounds"/>.</param>
        /// <param name="bottom">Bottom value for <see cref="Bounds"/>.</param>
        /// <param name="left">Left value for <see cref="Bounds"/>.</param>
        /// <param name="right">Right value for <see cref="Bounds"/>.</param>
        public Bounds(double top, double bottom, double left, double right)
        {
            // Values are stored as given, with no reordering or range checks. Callers must pass
            // top >= bottom and left <= right.
            Top = top;
            Bottom = bottom;
            Left = left;
            Right = right;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// The minimal latitude.
        /// </summary>
        /// <value><para>The minimal latitude.</para></value>
        [DataMember(Name = "Bottom")]
        public double Bottom { get; private set; }

        /// <summary>
        /// The minimal longitude.
        /// </summary>
        /// <value><para>The minimal longitude.</para></value>
        [DataMember(Name = "Left")]
        public double Left { get; private set; }

        /// <summary>
        /// The maximal longitude.
        /// </summary>
        /// <value><para>The maximal longitude.</para></value>
        [DataMember(Name = "Right")]
        public double Right { get; private set; }

        /// <summary>
        /// The maximal latitude.
        /// </summary>
        /// <value><para>The maximal latitude.</para></value>
        [DataMember(Name = "Top")]
        public double Top { get; private set; }

        /// <summary>
        /// The top left corner in latitude and longitude.
        /// </summary>
        /// <value><para>The latitude and longitude for the top left
        /// corner.</para></value>  
        public Position TopLeft
        {
            get
            {
                // Corners are built fresh on every read, so changing one does not alter these
                // bounds.
                return new Position(Top, Left);
            }
        }

        /// <summary>
        /// The top right corner in latitude and longitude.
        /// </summary>
        /// <value><para>The latitude and longitude for the top right
        /// corner.</para></value>
        public Position TopRight
        {
            get
            {
                return new Position(Top, Right);
            }
        }

        /// <summary>
        /// The bottom left corner in latitude and longitude.
        /// </summary>
        /// <value><para>The latitude and longitude for the bottom left
        /// corner.</para></value>
        public Position BottomLeft
        {
            get
            {
                return new Position(Bottom, Left);
            }
        }

        /// <summary>
        /// The bottom right corner in latitude and longitude.
        /// </summary>
        /// <value><para>The latitude and longitude for the bottom right
        /// corner.</para></value>       
        public Position BottomRight
        {
            get
            {
                return new Position(Bottom, Right);
            }
        }

        /// <summary>
        /// <para>
        /// The center of a <see cref="Bounds"/> object in latitude and longitude.</para>
        /// </summary>
        /// <value>
        /// <para>The latitude and longitude of the center of a <see cref="Bounds"/>
        /// object.</para>
        /// </value>
        public Position Center
        {
            get
            {
                // Plain midpoint in degrees, with no wrapping across the antimeridian.
                return new Position(
                    (Bottom + Top) * 0.5,
                    (Left + Right) * 0.5);
            }
        }

        /// <summary>
        /// The distance between the <see cref="TopLeft"/> and <see cref="BottomRight"/> 
        /// corners.
        /// </summary>
        /// <value><para>The distance between <see cref="TopLeft"/> and 
        /// <see cref="BottomRight"/>.</para></value>       
        public Distance Diagonal
        {
            get
            {
                // Great-circle length in meters, not in degrees.
                return this.TopLeft.DistanceTo(this.BottomRight);
            }
        }

        /// <summary>
        /// The distance in degrees of longitude between the <see cref="Left"/> and 
        /// <see cref="Right"/> edges.
        /// </summary>
        /// <value>
        /// <para>The distance in degrees of longitude between <see cref="Left"/> 
        /// and <see cref="Right"/>.</para>
        /// </value> 
        public double Width
        {
            get
            {
                // Degrees of longitude, not meters. A degree gets shorter in meters as latitude
                // rises.
                return Right - Left;
            }
        }

        /// <summary>
        /// The distance in degrees of latitude between the <see cref="Bottom"/> and
        /// <see cref="Top"/> edges.
        /// </summary>
        /// <value>
        /// <para>The distance in degrees of latitude between <see cref="Bottom"/> and 
        /// <see cref="Top"/>.</para>
        /// </value>    
        public double Height
        {
            get
            {
                return Top - Bottom;
            }
        }

        /// <summary>
        /// <para>
        /// <see langword="true"/> if the latitude and longitude of both corners are
        /// valid; otherwise, <see langword="false"/>.</para>
        /// </summary>
        public bool IsValid
        {
            get
            {
                // Checks only the two stored corners against the latitude and longitude ranges. It
                // does not check that Top >= Bottom.
                return (TopLeft.IsValid() && BottomRight.IsValid());
            }
        }

        #endregion

        /// <summary>
        /// <para>
        /// Determines whether a <see cref="Position"/> is
        /// within the boundaries of a <see cref="Bounds"/> object.</para>
        /// </summary>
        /// <param name="position"><para>The <see cref="Position"/> to
        /// examine.</para></param>
        /// <returns>
        /// <para><see langword="true"/> if <paramref name="position"/> is within
        /// the boundaries; otherwise, <see langword="false"/>.</para>
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="position"/> is <see langword="null"/>.</exception>
        public bool Contains(Position position)
        {
            if (position == null)
            {
                throw new ArgumentNullException("position");
            }

            // Inclusive on every edge: a point on the border counts as inside.
            return (position.Latitude <= Top) && (position.Latitude >= Bottom) && (position.Longitude <= Right) && (position.Longitude >= Left);
        }

        /// <summary>
        /// <para>
        /// Determines whether a <see cref="Bounds"/> parameter is entirely
        /// within the boundaries of another <see cref="Bounds"/> object.</para>
        /// </summary>
        /// <param name="bounds"><para>Subject boundaries.</para></param>
        /// <returns><para><see langword="true"/> if <paramref name="bounds"/> is within
        /// the boundaries; otherwise, <see langword="false"/>.</para></returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="bounds"/> is <see langword="null"/>.</exception>
        public bool Contains(Bounds bounds)
        {
            if (bounds == null)
            {
                throw new ArgumentNullException("bounds");
            }

            // Inclusive: identical bounds contain each other.
            return bounds.Top <= Top && bounds.Bottom >= Bottom && bounds.Right <= Right && bounds.Left >= Left;
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            // Weighted sum of the edge hashes. Overflow wraps in the default unchecked context.
            return Top.GetHashCode() * 3 +
                Bottom.GetHashCode() * 11 +
                Left.GetHashCode() * 17 +
                Right.GetHashCode() * 23;
        }

        /// <summary>
        /// <para>
        /// Computes the area shared by this <see cref="Bounds"/> object and the parameter
        /// <see cref="Bounds"/> object.</para>
        /// </summary>
        /// <param name="incomingBounds"><para>Incoming boundaries.</para>
        /// </param>
        /// <returns><para>The intersecting <see cref="Bounds"/> object, or
        /// <see langword="null"/> if no intersection exists.</para></returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="incomingBounds"/> is <see langword="null"/>.</exception>
        public Bounds GetIntersection(Bounds incomingBounds)
        {
            if (incomingBounds == null)
            {
                throw new ArgumentNullException("incomingBounds");
            }

            double computedLeft = Math.Max(Left, incomingBounds.Left);
            double computedBottom = Math.Max(Bottom, incomingBounds.Bottom);
            double computedRight = Math.Min(Right, incomingBounds.Right);
            double computedTop = Math.Min(Top, incomingBounds.Top);

            // Strict comparisons: boxes that only touch along an edge or at a corner give null,
            // not an empty box.
            return computedLeft < computedRight && computedBottom < computedTop ? new Bounds(
                new Position(computedTop, computedLeft),
                new Position(computedBottom, computedRight)) : null;
        }

        /// <summary>
        /// <para>
        /// Determines if a <see cref="Bounds"/> object intersects
        /// another <see cref="Bounds"/> object.</para>
        /// </summary>
        /// <param name="bounds"><para>Incoming boundaries.</para></param>
        /// <returns><para><see langword="true"/> if <paramref name="bounds"/>
        /// overlaps some part of this <see cref="Bounds"/>; otherwise,
        /// <see langword="false"/>.</para></returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="bounds"/> is <see langword="null"/>.</exception>
        public bool Intersects(Bounds bounds)
        {
            if (bounds == null)
            {
                throw new ArgumentNullException("bounds");
            }

            // Also strict: a shared edge alone is not an intersection, which matches
            // GetIntersection.
            return !(bounds.Top <= Bottom || bounds.Bottom >= Top || bounds.Right <= Left || bounds.Left >= Right);
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            // Invariant culture keeps "." as the decimal separator whatever the device locale.
            // Example output: "(48.2, 16.3),(48.1, 16.4)".
            var boundsString = "(" +
                Top.ToString(CultureInfo.InvariantCulture) +
                ", " +
                Left.ToString(CultureInfo.InvariantCulture) +
                "),(" +
                Bottom.ToString(CultureInfo.InvariantCulture) +
                ", " +
                Right.ToString(CultureInfo.InvariantCulture) +
                ")";

            return string.Format(CultureInfo.InvariantCulture, boundsString);
        }

        /// <summary>
        ///     <para>Returns a list version of this <see cref="Bounds"/> 
        ///     object.</para>
        /// </summary>
        /// <returns><para>A <see cref="IList{Position}"/> holding
        /// the four corners.</para></returns>
        internal IList<Position> ToList()
        {
            // Clockwise from top-left: TL, TR, BR, BL.
            return new List<Position>(4)
            {
                new Position (Top, Left),
                new Position (Top, Right),
                new Position (Bottom, Right),
                new Position (Bottom, Left)
            };
        }
    }
    #endregion // Types
}
