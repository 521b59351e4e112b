/*
 * Gives Dealer a search type and extra data so it can act as ISearchProperties; setters skip equal
 * values, otherwise they set IsChanged and call OnPropertyChanged.
 */
using System.Collections.Generic;

namespace DalleVik.Portable.Models.Search
{
	public class DealerSearch : Dealer, ISearchProperties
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
				// Reference check: any new dictionary instance counts as changed.
				if (_extendedData != value)
				{
					_extendedData = value;
					IsChanged = true;
					OnPropertyChanged(nameof(ExtendedData));
				}
			}
		}
	}
}
