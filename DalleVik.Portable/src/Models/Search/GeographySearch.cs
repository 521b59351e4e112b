/*
 * Plain ISearchProperties holder for a geographic result's name, place types, address and suggest
 * data; its auto-properties raise no change notifications.
 */
using System.Collections.Generic;

namespace DalleVik.Portable.Models.Search
{
	public class GeographySearch : ISearchProperties
	{
		public string MatchingName { get; set; }
		public IEnumerable<string> PlaceType { get; set; }
		public Address Address { get; set; }
		public SearchSuggest SearchSuggest { get; set; }
		public SearchTypeEnum SearchType { get; set; }
		public string Name { get; set; }
		public IDictionary<string, object> ExtendedData { get; set; }
	}
}
