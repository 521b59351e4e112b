using System.Collections.Generic;

namespace DalleVik.Portable.Models
{
	/// <summary>
	/// Lat/Lon Coordinates
	/// </summary>
	public class PolyLine
	{
		/// <summary>
		/// The four corner bounds and the center are not computed from Coordinates anywhere in this
		/// class. They stay null until a caller sets them, so null means "not supplied".
		/// </summary>
		LineType lineType;
		List<GeoCoordinate> geoCoordinates;
		GeoCoordinate? northWestBound;
		GeoCoordinate? southWestBound;
		GeoCoordinate? northEastBound;
		GeoCoordinate? southEastBound;
		GeoCoordinate? center;

		/// <summary>
		/// Coordinates starts as an empty list. Callers add points to this same list rather than
		/// replacing it.
		/// </summary>
		public PolyLine()
		{
			Coordinates = new List<GeoCoordinate>();
		}

		/// <summary>
		/// Gets or sets the type of the line.
		/// </summary>
		/// <value>The type of the line.</value>
		public LineType LineType
		{
			get { return lineType; }
			set { lineType = value; }
		}

		/// <summary>
		/// The coordinates collection with latitude and longitude pairs. 
		/// </summary>
		/// <value>The coordinates.</value>
		public List<GeoCoordinate> Coordinates
		{
			get { return geoCoordinates; }
			// Only this class can assign the list, and only the constructor does, so Coordinates
			// is not null after construction.
			private set { geoCoordinates = value; }
		}

		/// <summary>
		/// The North West coordinate bound of the polyline.
		/// </summary>
		/// <value>The north west bound.</value>
		public GeoCoordinate? NorthWestBound
		{
			get { return northWestBound; }
			set { northWestBound = value; }
		}

		/// <summary>
		/// The SouthWest coordinate bound of the polyline.
		/// </summary>
		/// <value>The south west bound.</value>
		public GeoCoordinate? SouthWestBound
		{
			get { return southWestBound; }
			set { southWestBound = value; }
		}

		/// <summary>
		/// The NorthEast coordinate bound of the polyline.
		/// </summary>
		/// <value>The north east bound.</value>
		public GeoCoordinate? NorthEastBound
		{
			get { return northEastBound; }
			set { northEastBound = value; }
		}

		/// <summary>
		/// The SouthEast coordinate bound of the polyline.
		/// </summary>
		/// <value>The south east bound.</value>
		public GeoCoordinate? SouthEastBound
		{
			get { return southEastBound; }
			set { southEastBound = value; }
		}

		/// <summary>
		/// The center of the bounding box of the polyline.
		/// </summary>
		/// <value>The center.</value>
		public GeoCoordinate? Center
		{
			get { return center; }
			set { center = value; }
		}
	}
}
