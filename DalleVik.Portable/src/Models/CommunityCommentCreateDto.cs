/*
 * Request body for creating a community comment, with an optional client-supplied id.
 * ConvertToModel needs Guid to be set and stamps the creation time with the current UTC time.
 */
using Prism.Common;
using System;
using Xamarin.Forms.Internals;

namespace DalleVik.Portable.Models
{
	public class CommunityCommentCreateDto : CommunityCommentUpdateDto
	{
		[Newtonsoft.Json.JsonProperty("id", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public Guid? Guid { get; set; }

		public CommunityComment ConvertToModel(string riderId, Guid? parentCommentId)
		{
			return new CommunityComment
			{
				Guid = Guid.Value,
				ParentId = parentCommentId,
				RiderId = riderId,
				CreationDate = DateTime.UtcNow,
				Comment = Comment
			};
		}
	}
}
