/*
 * Gives Sponsor a search type, extra data and a search-type/string asset pair so it can act as
 * ISearchProperties. Setters skip equal values and otherwise set IsChanged and call
 * OnPropertyChanged.
 */
using System.Collections.Generic;

namespace DalleVik.Portable.Models.Search
{
	public class SponsorSearch : Sponsor, ISearchProperties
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
				// Pairs compare by key and string content, so a new pair with the same key and
				// equal text raises nothing.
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
