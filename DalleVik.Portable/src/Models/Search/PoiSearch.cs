/*
 * Extends PointOfInterest with search type, extra data, suggest details and asset data for use as
 * ISearchProperties. Every setter skips equal values and otherwise sets IsChanged and calls
 * OnPropertyChanged.
 */
using System.Collections.Generic;

namespace DalleVik.Portable.Models.Search
{
	public class PoiSearch : PointOfInterest, ISearchProperties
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

		private SearchSuggest _searchSuggest;
		public SearchSuggest SearchSuggest
		{
			get
			{
				return _searchSuggest;
			}
			set
			{
				// SearchSuggest defines no equality operator, so this compares references, and a
				// copy with equal fields still counts as new.
				if (_searchSuggest != value)
				{
					_searchSuggest = value;
					IsChanged = true;
					OnPropertyChanged(nameof(SearchSuggest));
				}
			}
		}

		private KeyValuePair<SearchTypeEnum, string> _assetsData;
		public KeyValuePair<SearchTypeEnum, string> AssetsData
		{
			get { return _assetsData; }
			set
			{
				// The default comparer checks both key and string, so changing only the string is
				// still a change.
				if (!EqualityComparer<KeyValuePair<SearchTypeEnum, string>>.Default.Equals(AssetsData, value))
				{
					_assetsData = value;
					IsChanged = true;
					OnPropertyChanged(nameof(AssetsData));
				}
			}
		}
	}
}
