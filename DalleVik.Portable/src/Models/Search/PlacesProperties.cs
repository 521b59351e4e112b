/*
 * Adds a place type to PointOfInterest; only a different value sets IsChanged and raises
 * OnPropertyChanged.
 */
namespace DalleVik.Portable.Models.Search
{
	public class PlacesProperties : PointOfInterest
	{
		private POIType _placeType;
		public POIType PlaceType
		{
			get { return _placeType; }
			set
			{
				if (_placeType != value)
				{
					_placeType = value;
					IsChanged = true;
					OnPropertyChanged(nameof(PlaceType));
				}
			}
		}
	}
}
