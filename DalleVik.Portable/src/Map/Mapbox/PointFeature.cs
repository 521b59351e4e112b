/*
 * Map feature at a single coordinate, identified through SetCompoundIdentifier from an entity id
 * and an optional part id. Setting an equal coordinate raises no notification.
 */
namespace DalleVik.Portable.Map.Mapbox
{
	using DalleVik.Portable.Models;

	public class PointFeature : MapFeature
	{
		ILatLon coordinate;
		public ILatLon Coordinate
		{
			get { return coordinate; }
			set
			{
				if (Equals(Coordinate, value))
					return;

				coordinate = value;
				OnPropertyChanged();
			}
		}

		public PointFeature(string entityId, string partId = null)
		{
			SetCompoundIdentifier(entityId, partId);
		}

		public override string ToString()
		{
			return $"PointFeature@{GetHashCode()}";
		}
	}
}
