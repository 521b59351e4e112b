/*
 * Adds an optional id to the update payload's linked item, for creating an activity feed item.
 */
using System;

namespace DalleVik.Portable.Models
{
	public class ActivityFeedItemCreateDto : ActivityFeedItemUpdateDto
	{
		[Newtonsoft.Json.JsonProperty("id", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public Guid? Id { get; set; }
	}
}
