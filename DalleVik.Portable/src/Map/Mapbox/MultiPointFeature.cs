/*
 * Map feature made of a changeable list of coordinates, identified through SetCompoundIdentifier
 * from an entity id and an optional part id.
 */
namespace DalleVik.Portable.Map.Mapbox
{
	using DalleVik.Portable.Models;

	public class MultiPointFeature : MapFeature
	{
		ObservableCollectionEx<ILatLon> coordinates = new ObservableCollectionEx<ILatLon>();

		public MultiPointFeature(string entityId, string partId = null)
		{
			SetCompoundIdentifier(entityId, partId);
		}

		public ObservableCollectionEx<ILatLon> Coordinates
		{
			get { return coordinates; }
			set
			{
				// Notifies only when the collection object itself is replaced.
				if (Equals(Coordinates, value))
					return;

				coordinates = value;
				OnPropertyChanged();
			}
		}

		public override string ToString()
		{
			// The count is left blank when Coordinates is null.
			return $"MultiPointFeature@{GetHashCode()} {Coordinates?.Count}";
		}
	}
}
