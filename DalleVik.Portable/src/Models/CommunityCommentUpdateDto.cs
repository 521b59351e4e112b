/*
 * Request body for editing a comment's text. ConvertToModel attaches the given id, rider and
 * optional parent, and stamps the creation time with the current UTC time.
 */
using Prism.Common;
using System;
using Xamarin.Forms.Internals;

namespace DalleVik.Portable.Models
{
	public class CommunityCommentUpdateDto
	{
		[Newtonsoft.Json.JsonProperty("comment", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public string Comment { get; set; }

		public CommunityComment ConvertToModel(Guid commentId, string riderId, Guid? parentCommentId = null)
		{
			return new CommunityComment
			{
				Guid = commentId,
				ParentId = parentCommentId,
				RiderId = riderId,
				CreationDate = DateTime.UtcNow,
				Comment = Comment
			};
		}
	}
}
