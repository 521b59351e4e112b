/*
 * Maps community comments and their replies between models and JSON. Lists are sorted by creation
 * date, and a null or empty input gives null rather than an empty list. Only one level of replies
 * is carried. Replies are built through ConvertReplyToDto, which does not copy their own replies,
 * and ConvertToModels does not look below a comment's direct replies.
 */
using Prism.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms.Internals;

namespace DalleVik.Portable.Models
{
	public class CommunityCommentDto
	{
		public CommunityCommentDto(CommunityComment model = null)
		{
			if (model == null)
			{
				return;
			}

			// The model's RiderId is converted to a string here, while ConvertReplyToDto assigns
			// it directly.
			Id = model.Guid;
			ParentId = model.ParentId;
			RiderId = model.RiderId.ToString();
			UserName = model.UserName;
			CreationDate = model.CreationDate;
			Comment = model.Comment;

			Replies = ConvertRepliesToDtos(model.Replies);			
		}

		[Newtonsoft.Json.JsonProperty("id", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public Guid? Id { get; set; }
		[Newtonsoft.Json.JsonProperty("parentId", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public Guid? ParentId { get; set; }
		[Newtonsoft.Json.JsonProperty("riderId", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public string RiderId { get; set; }
		[Newtonsoft.Json.JsonProperty("userName", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public string UserName { get; set; }
		[Newtonsoft.Json.JsonProperty("creationDate", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public DateTime? CreationDate { get; set; }
		[Newtonsoft.Json.JsonProperty("comment", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public string Comment { get; set; }
		[Newtonsoft.Json.JsonProperty("replies", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public IEnumerable<CommunityCommentDto> Replies { get; set; }

		/// <summary>
		/// Returns null, not an empty list, when the input is null or empty. Otherwise it returns
		/// one DTO per comment, oldest first.
		/// </summary>
		public static IEnumerable<CommunityCommentDto> ConvertToCommunityCommentDtos(IEnumerable<CommunityComment> comments)
		{
			List<CommunityCommentDto> communityCommentDtos = null;
			if (comments != null && comments.Any())
			{
				communityCommentDtos = new List<CommunityCommentDto>();

				foreach (var c in comments.OrderBy(c => c.CreationDate))
				{
					var commentDto = new CommunityCommentDto(c);
					communityCommentDtos.Add(commentDto);
				}
			}

			return communityCommentDtos;
		}

		/// <summary>
		/// Top-level comments are sorted by creation date, but replies keep their given order. A
		/// new replies list is made for each comment that has replies, so comments never share a
		/// list.
		/// </summary>
		public static IEnumerable<CommunityComment> ConvertToModels(IEnumerable<CommunityCommentDto> dtos)
		{
			List<CommunityComment> comments = null;
			List<CommunityComment> replies = null;
			if (dtos != null && dtos.Any())
			{
				comments = new List<CommunityComment>();
				foreach (var c in dtos.OrderBy(c => c.CreationDate))
				{
					var comment = c.ConvertToModel();
					if (c.Replies != null && c.Replies.Any())
					{
						replies = new List<CommunityComment>();
						foreach (var reply in c.Replies)
						{
							replies.Add(reply.ConvertToModel());
						}

						comment.Replies = replies;
					}

					comments.Add(comment);
				}
			}

			return comments;
		}

		/// <summary>
		/// A missing Id becomes the default Guid rather than throwing. Replies are not copied here,
		/// and ConvertToModels attaches them.
		/// </summary>
		public CommunityComment ConvertToModel()
		{
			return new CommunityComment
			{
				Guid = Id.GetValueOrDefault(),
				ParentId = ParentId,
				RiderId = RiderId,
				UserName = UserName,
				CreationDate = CreationDate,
				Comment = Comment
			};
		}

		/// <summary>
		/// Returns null when the input is null or empty. Otherwise it returns the replies oldest
		/// first.
		/// </summary>
		private IEnumerable<CommunityCommentDto> ConvertRepliesToDtos(IEnumerable<CommunityComment> models)
		{
			List<CommunityCommentDto> dtos = null;

			if (models != null && models.Any())
			{
				dtos = new List<CommunityCommentDto>();
				foreach (var model in models.OrderBy(c => c.CreationDate))
				{
					dtos.Add(ConvertReplyToDto(model));
				}
			}

			return dtos;
		}

		/// <summary>
		/// Calling the constructor with null skips its mapping, so the fields are set here and the
		/// reply's own Replies stay null.
		/// </summary>
		private CommunityCommentDto ConvertReplyToDto(CommunityComment model)
		{
			return new CommunityCommentDto(null)
			{
				Id = model.Guid,
				ParentId = model.ParentId,
				RiderId = model.RiderId,
				UserName = model.UserName,
				CreationDate = model.CreationDate,
				Comment = model.Comment
			};
		}
	}
}
