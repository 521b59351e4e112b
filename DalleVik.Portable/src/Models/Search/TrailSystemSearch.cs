/*
 * Adds search type and extra data to TrailSystem for use as ISearchProperties, with setters that
 * flag IsChanged and notify only on a new value.
 */
using System.Collections.Generic;

namespace DalleVik.Portable.Models.Search
{
	public class TrailSystemSearch : TrailSystem, ISearchProperties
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
				// Only a different dictionary reference counts as a change.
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
