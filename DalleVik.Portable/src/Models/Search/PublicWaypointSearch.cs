/*
 * Adds search type, extra data, asset data and an address to PublicWaypoint so it can serve as
 * ISearchProperties. Each setter only acts when the value differs, then sets IsChanged and raises
 * OnPropertyChanged.
 */
using System.Collections.Generic;

namespace DalleVik.Portable.Models.Search
{
	public class PublicWaypointSearch : PublicWaypoint, ISearchProperties
	{
		private SearchTypeEnum _searchType;
		public SearchTypeEnum SearchType
		{
			get
			{
				return _searchType;
			}
			set
			{
				if (_searchType != value)
				{
					_searchType = value;
					IsChanged = true;
					OnPropertyChanged(nameof(SearchType));
				}
			}
		}

		private IDictionary<string, object> _extendedData;
		public IDictionary<string, object> ExtendedData
		{
			get
			{
				return _extendedData;
			}
			set
			{
				if (_extendedData != value)
				{
					_extendedData = value;
					IsChanged = true;
					OnPropertyChanged(nameof(ExtendedData));
				}
			}
		}

		private KeyValuePair<SearchTypeEnum, string> _assetsData;
		public KeyValuePair<SearchTypeEnum, string> AssetsData
		{
			get { return _assetsData; }
			set
			{
				// Reads the current pair through the getter and compares key and string together,
				// so either one differing triggers the update.
				if (!EqualityComparer<KeyValuePair<SearchTypeEnum, string>>.Default.Equals(AssetsData, value))
				{
					_assetsData = value;
					IsChanged = true;
					OnPropertyChanged(nameof(AssetsData));
				}
			}
		}

		private Address _address;
		public Address Address
		{
			get { return _address; }
			set
			{
				// object.Equals makes two null addresses equal, so clearing an already empty
				// address raises nothing.
				if (!object.Equals(_address, value))
				{
					_address = value;
					IsChanged = true;
					OnPropertyChanged(nameof(Address));
				}
			}
		}
	}
}
