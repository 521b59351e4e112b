/*
 * JSON body for updating an activity feed item; it carries only the optional linked item.
 */
namespace DalleVik.Portable.Models
{
	public class ActivityFeedItemUpdateDto
	{
		[Newtonsoft.Json.JsonProperty("linkedItem", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public ActivityLinkedContentDto LinkedItem { get; set; }
	}
}
