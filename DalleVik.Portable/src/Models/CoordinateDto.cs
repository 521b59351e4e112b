/*
 * Copies latitude and longitude from any ILatLon; a null coordinate throws ArgumentNullException.
 */
using System;

namespace DalleVik.Portable.Models
{
	public class CoordinateDto
	{
		public CoordinateDto(ILatLon coordinate)
		{
			if (coordinate == null)
			{
				throw new ArgumentNullException(nameof(coordinate));
			}
			Latitude = coordinate.Latitude;
			Longitude = coordinate.Longitude;
		}
		public double Latitude { get; set; }
		public double Longitude { get; set; }
	}
}
