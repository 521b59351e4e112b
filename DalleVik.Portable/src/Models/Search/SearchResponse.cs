/*
 * Session id plus two result collections, main and nearby.
 */
namespace DalleVik.Portable.Models.Search
{
	public class SearchResponse
	{
		public string SessionId { get; set; }
		public SearchFeatureCollection Results { get; set; }
		public SearchFeatureCollection NearbyResults { get; set; }
	}
}
