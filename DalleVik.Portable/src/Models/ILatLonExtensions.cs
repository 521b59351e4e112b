using System;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Graphics;
using DalleVik.Portable.Models.Units;

namespace DalleVik.Portable.Models
{
    /// <summary>
    /// Flat-earth helpers built on a fixed meters-per-degree constant. Only DistanceTo uses the
    /// spherical haversine formula.
    /// </summary>
    public static class ILatLonExtensions
    {
        #region Constants

        /// <summary>
        /// <para>
        /// Constant value, in meters, representing the approximate circumference of
        /// the earth divided by 360 degrees.</para>
        /// </summary>
        public const double MetersPerDegreeLatitude = 111120.0;

        /// <summary>
        /// <para>
        /// Constant of the maximum number of decimal digits in a latitude or
        /// longitude value.</para>
        /// </summary>
        public const int MaxDecimalDigits = 6;

        //
        // Position of (0, 0) is the same position as WGS84
        // near to the coast of Ghana.
        // This tolerance must be applied for zero comparisons in double computations.

        private const double ZeroPositionTolerance = 9.999999747378752e-06;

        #endregion

        #region Public Methods

        /// <summary>
        ///     <para>Calculates the distance between two latitude and
        ///     longitude coordinates.</para>
        /// </summary>
        /// <param name="a">
        ///     <para>Start position.</para></param>
        /// <param name="b">
        ///     <para>Finish position.</para></param>
        /// <returns>
        ///     <para>A new <see cref="Distance"/> object that represents
        ///     the distance between the start and finish coordinates.</para>
        /// </returns>
        public static Distance DistanceTo(this ILatLon a, ILatLon b)
        {
            // A null in either position reaches HaversineDistance, which returns double.MaxValue
            // rather than throwing.
            return Distance.InMeters(a.HaversineDistance(b));
        }

        /// <summary>
        /// <para>
        /// Calculates the displacement vector from start to finish positions
        /// in meters.</para>
        /// </summary>
        /// <param name="a">
        ///     <para>The starting position.</para></param>
        /// <param name="b">
        ///     <para>The ending position.</para></param>
        /// <returns>
        ///     <para>
        ///     A <see cref="PointD"/> object. This object has two component
        ///     fields: <see langword="Easting"/> and <see langword="Northing"/>.
        ///     The <see langword="Easting"/> value is the west-east component of
        ///     the displacement vector in meters. The
        ///     <see langword="Northing"/> value is the south-north component
        ///     of the displacement vector in meters.</para>
        ///     <para>The accuracy of this computation decreases rapidly for 
        ///     very distant points.</para>
        /// </returns>
        public static PointD MetersTo(this ILatLon a, ILatLon b)
        {
            // A null target gives a zero vector.
            if (b == null)
            {
                return new PointD();
            }

            // using n-s meters per difference in latitude,
            // calculate the north-south component

            double northing =
                (b.Latitude - a.Latitude) * MetersPerDegreeLatitude;

            // using e-w meters per difference in longitude,
            // calculate the east-west component where it varies
            // with latitude

            double easting =
                (b.Longitude - a.Longitude) *
                MetersPerDegreeLatitude *
                Math.Cos(a.Latitude * Math.PI / 180.0);

            // Example: 0.001° of longitude at latitude 60° gives easting 0.001 × 111120 × 0.5 =
            // 55.56 m.
            return new PointD(easting, northing);
        }

        /// <summary>
        ///     <para>Calculates the distance and bearings to a position.</para>
        /// </summary>
        /// <param name="start">
        ///     <para>The point where the travel begins.</para>
        /// </param>
        /// <param name="distance">
        ///     <para>The distance along the bearing.</para>
        /// </param>
        /// <param name="bearingDegrees">
        ///     <para>Direction from 0 to 360 degrees. Values below 0 degrees
        ///     and above 360 degrees will be wrapped.</para>
        /// </param>
        /// <returns>
        ///     <para>A new position start + distance in direction bearing.</para>
        /// </returns>
        public static ILatLon Destination(
            this ILatLon start, Distance distance, double bearingDegrees)
        {
            // North is bearing zero and means increasing latitude.

            double bearingSouth = (90.0 - bearingDegrees) * Math.PI / 180.0;
            // A degree of longitude shrinks with the cosine of the start latitude.
            double metersPerLongitude =
                MetersPerDegreeLatitude * Math.Cos(start.Latitude * Math.PI / 180.0);
            // Bearing 0 puts the whole distance on latitude and bearing 90 puts it on longitude.
            // Example: 1111.2 m at bearing 0 adds 0.01° of latitude.
            double offsetSouth = distance.Meters * Math.Sin(bearingSouth) /
                MetersPerDegreeLatitude;
            double offsetEast = distance.Meters * Math.Cos(bearingSouth) /
                metersPerLongitude;

            return new Position(start.Latitude + offsetSouth, start.Longitude + offsetEast);
        }

        /// <summary>
        ///     <para>Calculates the bearing between two positions.</para>
        /// </summary>
        /// <params name="start">
        ///     <para>The position where the travel begins.</para></params>
        /// <params name="position">
        ///     <para>The position where the travel ends.</para></params>
        /// <returns>
        ///     <para>True North bearing between start and position.</para>
        /// </returns>
        public static Angle BearingTo(this ILatLon start, Position position)
        {
            // A null position gives a zero vector, and Atan2(0, 0) is 0, so the bearing comes out
            // as 0.
            PointD v = start.MetersTo(position);
            //since north-to-south maps the z-axis, and radians start counter
            //clock wise from the x-axis our north bearing would be:
            var degrees = (float)(Math.Atan2(v.X, v.Y) * (float)(180.0 / Math.PI));
            // Atan2(x, y) measures clockwise from north in (-180, 180]. Negative values are moved
            // into [0, 360). Example: due west gives -90, which becomes 270.
            if (degrees < 0)
            {
                degrees += 360.0f;
            }
            return Angle.InDegrees(degrees);
        }

        /// <summary>
        /// <para>
        ///     Nullable test for zero position.</para>
        /// </summary>
        /// <param name="position">
        ///     <para>The position to test.</para></param>
        /// <returns>
        ///     <para><see langword="true"/> if the latitude and longitude values are
        ///     approximately zero. <see langword="false" /> if either of the
        ///     latitude or longitude values are non-zero.</para>
        /// </returns>
        /// <remarks><para>This "zero" position is the same geographic
        /// cooridinates as WGS84, just off the coast of Ghana.</para></remarks>
        public static bool IsZero(this ILatLon position)
        {
            // The tolerance is about 1e-5 degrees, roughly 1.1 m of latitude. Both axes must be
            // inside it.
            return
                Math.Abs(position.Latitude) < ZeroPositionTolerance &&
                Math.Abs(position.Longitude) < ZeroPositionTolerance;
        }

        /// <summary>
        /// <para>
        ///     Validates that a position is not <see cref="Double.NaN"/>, less
        ///     than -90 or greater than 90 degrees for latitudes, and less than
        ///     -180 or greater than 180 for longitudes.</para>
        /// </summary>
        /// <params name="pos">
        /// <para>The position to test.</para></params>
        /// <returns>
        /// <para><see langword="true"/> if this is a valid position.</para>
        /// </returns>
        public static bool IsValid(this ILatLon pos)
        {
            // The limits are inclusive: ±90 and ±180 themselves are valid. NaN and infinities
            // fail.
            if (Double.IsNaN(pos.Latitude) || Math.Abs(pos.Latitude) > 90)
            {
                return false;
            }

            if (Double.IsNaN(pos.Longitude) || Math.Abs(pos.Longitude) > 180)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        ///     <para>Rounds latitudes or longitudes to a precision based on
        ///     decimal degrees.</para>
        /// </summary>
        /// <param name="coordinate">
        ///     <para>The latitude or longitude to round.</para></param>
        /// <returns>
        ///     <para>A double round to six decimal places, which is precision
        ///     to 0.125 meters.</para>
        /// </returns>
        public static double RoundCoordinate(this double coordinate)
        {
            // Precision to 0.125 meters.
            return Math.Round(coordinate, MaxDecimalDigits);
        }

        /// <summary>
        ///     <para>Calculates the Haversine distance.</para>
        /// </summary>
        /// <remarks>
        ///     <para>Does not take into account elevation above sea level.</para>
        /// </remarks>
        /// <param name="pos1">
        ///     <para>A latitude and longitude coordinate.</para></param>
        /// <param name="pos2">
        ///     <para>Another latitude and a longitude coordinate.</para></param>
        /// <returns>
        ///     <para>The shortest path between two latitude and longitude
        ///     coordinates in meters.</para>
        /// </returns>
        private static double HaversineDistance(this ILatLon pos1, ILatLon pos2)
        {
            // A missing position yields the largest distance instead of an exception.
            if (pos1 == null || pos2 == null)
            {
                return double.MaxValue;
            }

            // Earth's radia in meters
            const double R = 6371000;
            
            // Both deltas are in radians and taken as pos2 minus pos1. The sign does not matter
            // once squared through Sin.
            double lat = (pos2.Latitude - pos1.Latitude) * (float)(Math.PI / 180);
            double lon = (pos2.Longitude - pos1.Longitude) * (float)(Math.PI / 180);

            double a = Math.Sin(lat / 2) * Math.Sin(lat / 2) +
                Math.Cos(pos1.Latitude * (float)(Math.PI / 180)) *
                Math.Cos(pos2.Latitude * (float)(Math.PI / 180)) *
                Math.Sin(lon / 2) *
                Math.Sin(lon / 2);

            // Rounding can push sqrt(a) slightly above 1. Clamping keeps Asin from returning NaN
            // for near-antipodal points.
            double c = 2 * Math.Asin(Math.Min(1, Math.Sqrt(a)));

            return R * c;
        }
        #endregion
    }
}
