/*
 * Extends PointOfInterest with a list of place types and a category search string, each setter
 * setting IsChanged and notifying only when the value differs.
 */
using System.Collections.Generic;
using DalleVik.Portable.Models.DTOs.TrailApi;

namespace DalleVik.Portable.Models.V2.Search
{
	public class PlacesSearch : PointOfInterest
	{
		private List<PlaceType> _placeType;
		public List<PlaceType> PlaceType
		{
			get
			{
				return _placeType;
			}
			set
			{
				// Compares list references, so adding items to the current list raises nothing.
				if (_placeType != value)
				{
					_placeType = value;
					IsChanged = true;
					OnPropertyChanged(nameof(PlaceType));
				}
			}
		}

		private string _poiCategorySearch;
		public string PoiCategorySearch
		{
			get { return _poiCategorySearch; }
			set
			{
				if (_poiCategorySearch != value)
				{
					_poiCategorySearch = value;
					IsChanged = true;
					OnPropertyChanged(nameof(PoiCategorySearch));
				}
			}
		}
	}
}
