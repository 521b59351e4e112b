/*
 * Groups search hits under a type string; Features is any IEnumerable.
 */
using System.Collections.Generic;

namespace DalleVik.Portable.Models.Search
{
	public class SearchFeatureCollection
	{
		public string Type { get; set; }
		public IEnumerable<SearchFeature> Features { get; set; }
	}
}
