/*
 * Makes the V2 PlannedRide usable as ISearchProperties by adding search type, extra data and
 * address, with change tracking on each setter.
 */
using System.Collections.Generic;
using DalleVik.Portable.Models.V2;

namespace DalleVik.Portable.Models.Search
{
    using PlannedRide = DalleVik.Portable.Models.V2.PlannedRide;
	/// <summary>
	/// The alias above makes PlannedRide mean the V2 type inside this namespace block.
	/// </summary>
	public class PlannedRideSearch : PlannedRide, ISearchProperties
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
				// A new dictionary instance is a change even if its entries match.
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
