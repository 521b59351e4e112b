/*
 * Base for DTOs, holding the id and the lifecycle dates read from JSON. Creation and modification
 * dates each have two JSON spellings, mapped to separate properties. Null values are left out when
 * serializing.
 */
using System;
using System.Collections.Generic;

namespace DalleVik.Portable.Models
{
	public class BaseDto
	{
		[Newtonsoft.Json.JsonProperty("id", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public Guid? Id { get; set; }

		[Newtonsoft.Json.JsonProperty("creationDate", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public DateTime? CreationDate { get; set; }

		[Newtonsoft.Json.JsonProperty("createDate", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public DateTime? CreateDate { get; set; }
		[Newtonsoft.Json.JsonProperty("updatedate", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public DateTime? Updatedate { get; set; }

		[Newtonsoft.Json.JsonProperty("modificationDate", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public DateTime? ModificationDate { get; set; }

		[Newtonsoft.Json.JsonProperty("lastModifiedDate", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public DateTime? LastModifiedDate { get; set; }
		[Newtonsoft.Json.JsonProperty("deletionDate", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public DateTime? DeletionDate { get; set; }

		/// <summary>
		/// Newtonsoft puts every JSON property with no matching member here when reading, and
		/// writes them back out when serializing. Unknown fields therefore survive a round trip
		/// through this DTO.
		/// </summary>
		[Newtonsoft.Json.JsonExtensionData]
		public System.Collections.Generic.IDictionary<string, Newtonsoft.Json.Linq.JToken> ExtensionData { get; set; }

	}
}
