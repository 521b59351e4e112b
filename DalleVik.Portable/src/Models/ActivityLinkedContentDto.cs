/*
 * JSON reference to linked content: the entity type plus the optional guid of the linked item.
 */
using System;

namespace DalleVik.Portable.Models
{
	public class ActivityLinkedContentDto
	{
		[Newtonsoft.Json.JsonProperty("entityType", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public EntityType EntityType { get; set; }

		[Newtonsoft.Json.JsonProperty("guid", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public Guid? Id { get; set; }
	}
}
