/*
 * One search hit pairing a type and geometry with any ISearchProperties implementation.
 */
using DalleVik.Portable.Models.DTOs.Search;

namespace DalleVik.Portable.Models.Search
{
	public class SearchFeature
	{
		public string Type { get; set; }
		public SearchGeometry Geometry { get; set; }
		public ISearchProperties Properties { get; set; }
	}
}
