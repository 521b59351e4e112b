/*
 * Extends Collection with a search type, extra key/value data and an address so it can act as
 * ISearchProperties. Each setter acts only on a new value, then sets IsChanged and calls
 * OnPropertyChanged.
 */
using System.Collections.Generic;

namespace DalleVik.Portable.Models.Search
{
	public class CollectionSearch : Collection, ISearchProperties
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
				// Compares references, so a different dictionary with equal contents still counts
				// as a change.
				if (_extendedData != value)
				{
					_extendedData = value;
					IsChanged = true;
					OnPropertyChanged(nameof(ExtendedData));
				}
			}
		}

		private Address _address;
		public Address Address
		{
			get
			{
				return _address;
			}
			set
			{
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
