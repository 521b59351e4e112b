/*
 * Holds a suggestion's id, endpoint and method as strings, MultiRetrievable included.
 */
namespace DalleVik.Portable.Models.Search
{
	public class SearchSuggest
	{
		public string Id { get; set; }
		public string Endpoint { get; set; }
		public string Method { get; set; }
		public string MultiRetrievable { get; set; }
	}
}
