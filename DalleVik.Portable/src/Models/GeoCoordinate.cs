using System;
using System.Linq;

namespace DalleVik.Portable.Models
{
    /// <summary>
	/// Represents a structure that defines a geographical position in decimal
	/// degrees.
	/// </summary>
	public struct GeoCoordinate:IEquatable<GeoCoordinate>, ILatLon
	{
		/// <summary>
		/// The maximum allowed accuracy when measured in decimal degrees.
		/// </summary>
		public const double MaxDecimalDegreeAccuracy = 0.0001d;

        /// <summary>
        /// Mutable struct: changing a copy through Latitude or Longitude leaves the original
        /// untouched.
        /// </summary>
        double latitude, longitude;

		/// <summary>
		/// Initializes a new instance of the <see cref="GeoCoordinate"/> struct.
		/// </summary>
		/// <param name="latitude">Latitude in decimal degrees.</param>
		/// <param name="longitude">Longitude in decimal degrees.</param>
		public GeoCoordinate (double latitude, double longitude)
		{
			this.latitude = latitude;
			this.longitude = longitude;
		}

		public GeoCoordinate (ILatLon position):this(position.Latitude,position.Longitude)
		{

		}

		public GeoCoordinate (double latitude, double longitude, double elevation) : this(latitude, longitude)
		{
			Elevation = elevation;
		}

		/// <summary>
		/// The GeoJSON position: longitude first.
		/// </summary>
		public double[] ToPositionArray () => new[] { Longitude, Latitude };

		public string GetLatLongForDisplay () => string.Format ("{0:F5}, {1:F5}", Latitude, Longitude);

		public static explicit operator Position(GeoCoordinate coordinate) => new Position(coordinate);

		/// <summary>
		/// Gets or sets the latitude in decimal degrees.
		/// </summary>
		/// <value>The latitude.</value>
		public double Latitude {
			get {
				return latitude;
			}
			set {
				latitude = value;
			}
		}

		/// <summary>
		/// Gets or sets the longitude in decimal degrees.
		/// </summary>
		/// <value>The longitude.</value>
		public double Longitude {
			get {
				return longitude;
			}
			set {
				longitude = value;
			}
		}

        /// <summary>Height in meters; 0 when not known.</summary>
        public double Elevation { get; set; }

        public double DistanceInMeters (GeoCoordinate coordinate)
        {
            // Both points are turned into Position so the distance uses that type's calculation.
            Position coordinatePosition = new Position (coordinate.latitude, coordinate.longitude);
            Position thisPosition = new Position (this.latitude, this.longitude);
            return coordinatePosition.DistanceTo (thisPosition);
        }

        /// <summary>
        /// Plain average of each component, e.g. (10, 20) and (12, 24) give (11, 22).
        /// </summary>
        public GeoCoordinate Inbetween (GeoCoordinate coordinate)
        {
            return new GeoCoordinate (new double[] { this.latitude, coordinate.latitude }.Average (), new double[] {
                this.longitude,
                coordinate.longitude
            }.Average ());
        }

		#region implemented abstract members of IEquatable
		
		/// <summary>
		/// Determines whether the specified <see cref= "System.Object"/> is equal to this instance.
		/// </summary>
		/// <param name='obj'>The <see cref= "System.Object"/> to compare with
		/// this instance.</param>
		/// <returns><c>true</c> if the specified <see cref= "System.Object"/> is equal
		/// to this instance; otherwise, <c>false</c>.</returns>
		public override bool Equals (object obj)
		{
			// Only a boxed GeoCoordinate can be equal; any other type, including Position, is not.
			return obj is GeoCoordinate && Equals ((GeoCoordinate)obj);
		}

		/// <summary>
		/// Determines whether the specified <see cref= "GeoCoordinate"/> is equal
		/// to this instance.
		/// </summary>
		/// <param name='other'>
		/// The coordinate to compare with this instance.
		/// </param>
		/// <returns>
		/// <c>true</c> if both coordinates lie within the allowed accuracy; otherwise, <c>false</c>.
		/// </returns>
		public bool Equals (GeoCoordinate other)
		{
			// Comparison within a tolerance: 0.00005 and 0 count as equal, 0.0002 and 0 do not.
			// Because of the tolerance, a equal to b and b equal to c does not imply a equal to c.
			return Math.Abs (Latitude - other.Latitude) < MaxDecimalDegreeAccuracy &&
		      Math.Abs (Longitude - other.Longitude) < MaxDecimalDegreeAccuracy;
		}
		#endregion
		
		/// <summary>
		/// Serves as a hash function for a <see cref="GeoCoordinate"/> object.
		/// </summary>
		/// <returns>
		/// A hash code for this instance that is suitable for use in hashing
		/// algorithms and data structures such as a hash table.
		/// </returns>
		public override int GetHashCode ()
		{
			return Latitude.GetHashCode () ^ Longitude.GetHashCode ();
		}
		
		/// <summary>
		/// Returns a <see cref="System.String"/> that represents the current
		/// <see cref="GeoCoordinate"/>.
		/// </summary>
		/// <returns>
		/// A <see cref="System.String"/> that represents the current
		/// <see cref="GeoCoordinate"/>.
		/// </returns>
		public override string ToString ()
		{
			return string.Format ("[GeoCoordinate: Latitude={0}, Longitude={1}]", Latitude, Longitude);
		}
	}
}
