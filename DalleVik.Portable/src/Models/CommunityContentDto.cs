/*
 * Maps a post's community data: likes, ratings, the current rider's own like and comments. Going
 * out, the individual likes are collapsed into one count per like type. Coming back,
 * ConvertToModel turns each count entry into a single Like that carries that count. Comments go
 * through CommunityCommentDto in both directions, sorted by creation date.
 */
using DalleVik.Portable.Models.DTOs.ActivityFeed;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DalleVik.Portable.Models
{
    public class CommunityContentDto
    {
        /// <summary>
        /// A null model leaves every member null. Ratings and LikeCounts also stay null when the
        /// model has none.
        /// </summary>
        public CommunityContentDto(CommunityContent model = null)
        {
            if (model == null)
                return;

            LikeValue = model.LikeValue;
            Comments = CommunityCommentDto.ConvertToCommunityCommentDtos(model.Comments);

            SetLikes(model);

            if (model.Ratings != null)
            {
                Ratings = new RatingDto(model.Ratings);
            }
        }

        [Newtonsoft.Json.JsonProperty("ratings", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public RatingDto Ratings { get; set; }
        [Newtonsoft.Json.JsonProperty("likeCounts", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public IEnumerable<LikeCountDto> LikeCounts { get; set; }
        [Newtonsoft.Json.JsonProperty("myLikeType", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public LikeType? LikeValue { get; set; }
        [Newtonsoft.Json.JsonProperty("comments", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public IEnumerable<CommunityCommentDto> Comments { get; set; }

        public CommunityContent ConvertToModel()
        {
            return new CommunityContent
            {
                Comments = CommunityCommentDto.ConvertToModels(Comments),
                Likes = LikeCounts != null ? new List<Like>(LikeCounts.Select(a => new Like { Count = a.Count.GetValueOrDefault(), Type = a.Type })) : null,
                LikeValue = LikeValue,
                Ratings = Ratings?.ToRating()
            };
        }

        /// <summary>
        /// Groups likes by type into counts. Likes of types A, A, B give [A: 2, B: 1], listed in
        /// the order each type first appears.
        /// </summary>
        private void SetLikes(CommunityContent model)
        {
            void AddLike(List<LikeCountDto> likes, Like like)
            {
                var match = likes.FirstOrDefault(c => c.Type == like.Type);
                if (match == null)
                {
                    likes.Add(new LikeCountDto
                    {
                        Type = like.Type,
                        Count = 1
                    });
                }
                else
                {
                    match.Count++;
                }
            }

            // Without any likes, LikeCounts stays null, so "likeCounts" is left out of the JSON.
            if (model.Likes?.Any() ?? false)
            {
                var likes = new List<LikeCountDto>();
                foreach (var like in model.Likes)
                {
                    AddLike(likes, like);
                }
                LikeCounts = likes;
            }
        }
    }

    public class LikeCountDto
    {
        [Newtonsoft.Json.JsonProperty("type", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public LikeType Type { get; set; }
        [Newtonsoft.Json.JsonProperty("count", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? Count { get; set; }
    }
}
