/*
 * Wraps an ActivityFeedItem as a bindable list row. The constructor copies identity, text and
 * favorite state, then resolves the feed item's model and entity type. Only when a model is found
 * does it fill sharer info, share date, and the like, comment and rating values from the community
 * content. The row keeps a reference to its source feed item, and UpdateFeedItem writes the row's
 * current values back into it. GetImages and GetFlyBy read the resolved Model, and the button
 * image names are derived from IsLikedByUser and HasComments.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using PropertyChanged;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.PageModels
{
    public class ActivityListItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Leaves ActivityFeedItem and Model null, so GetImages returns an empty list and GetFlyBy
        /// returns null for such an instance.
        /// </summary>
        public ActivityListItem()
        {
        }

        public ActivityListItem(ActivityFeedItem activityFeedItem)
        {
            // Must be assigned before PopulateFromFeedItem runs, because AssignModel reads this
            // property rather than the argument.
            ActivityFeedItem = activityFeedItem;
            PopulateFromFeedItem(activityFeedItem);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void PopulateFromFeedItem(ActivityFeedItem activityFeedItem)
        {
            Guid = activityFeedItem.Guid;
            Name = activityFeedItem.Name;
            Description = activityFeedItem.Description;
            IsFavoritedByUser = activityFeedItem.FavoritesCollectionId.HasValue;

            AssignModel();

            // With no model, SharedByRiderInfo stays null and the date, counts and rating keep
            // their defaults.
            if (Model == null)
            {
                return;
            }

            this.SharedByRiderInfo = new SharedByRiderModel
            {
                Name = string.IsNullOrEmpty(activityFeedItem.SharedByName)
                    ? string.Empty
                    : activityFeedItem.SharedByName,
                RiderId = string.IsNullOrEmpty(activityFeedItem.RiderId)
                    ? string.Empty
                    : activityFeedItem.RiderId
            };

            // A missing creation date becomes DateTime.MinValue instead of staying null.
            this.SharedOnDate = activityFeedItem.CreationDate ?? DateTime.MinValue;
            
            // Without community content, the like, comment and rating values stay at their
            // defaults.
            if (activityFeedItem.CommunityContent == null)
            {
                return;
            }

            // A null LikeValue leaves IsLikedByUser untouched, which is false on a new instance.
            if (activityFeedItem.CommunityContent.LikeValue != null)
            {
                IsLikedByUser = activityFeedItem.CommunityContent.LikeValue == LikeType.Like;
            }

            Comments = activityFeedItem.CommunityContent.Comments?.Count() ?? 0;

            // Only Like-type entries count: for Likes of [{None, 2}, {Like, 5}] the filter leaves
            // one entry and Likes becomes 5. A null or like-free list gives 0.
            List<Like> likeCountList = activityFeedItem.CommunityContent.Likes?.Where(x => x.Type == LikeType.Like).ToList();
            Likes = likeCountList != null && likeCountList.Any() ? likeCountList[0].Count : 0;
            
            Rating = activityFeedItem.CommunityContent?.Ratings;
        }

        public ActivityFeedItem ActivityFeedItem { get; private set; }

        public Guid Guid { get; set; }

        public Guid? ParentEventGuid { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public int Comments { get; set; }

        public int Likes { get; set; }

        /// <summary>
        /// The AlsoNotifyFor attribute from the PropertyChanged library makes a change here also
        /// raise a notification for LikeButtonImage. HasComments does the same for
        /// CommentButtonImage.
        /// </summary>
        [AlsoNotifyFor(nameof(LikeButtonImage))]
        public bool IsLikedByUser { get; set; }

        public bool IsFavoritedByUser { get; set; }

        public SharedByRiderModel SharedByRiderInfo { get; set; }

        public DateTime SharedOnDate { get; set; }

        public EntityType EntityType { get; set; }

        public Rating Rating { get; set; }
        
        /// <summary>
        /// A null Rating or null MyRating counts as 0: MyRating 3 gives true, and 0 gives false.
        /// </summary>
        public bool IsRatedByUser => (Rating?.MyRating ?? 0) > 0;

        public ModelBase Model { get; set; }

        [AlsoNotifyFor(nameof(CommentButtonImage))]
        public bool HasComments { get; set; }

        public string CommentButtonImage => this.HasComments ? "IconCommented.png" : "IconComments.png";
        
        public string LikeButtonImage => this.IsLikedByUser ? "IconLikedBlack.png" : "IconLikeBlack.png";

        public string GetFlyBy()
        {
            // Returns a URL only for models that implement IModelWithFlyBy; any other model, or no
            // model, gives null.
            if (Model is IModelWithFlyBy imageModelWithFlyByModel)
            {
                return imageModelWithFlyByModel.FlyByUrl;
            }
            return null;
        }

        public IEnumerable<ImageModel> GetImages()
        {
            List<ImageModel> images = new List<ImageModel>();

            if (Model == null)
            {
                return images;
            }

            // Each cast assumes Model's runtime type matches EntityType. Events list the cover
            // image before the other images, and any other entity type yields an empty list.
            switch (this.EntityType)
            {
                case EntityType.Event:
                    Event eventModel = (Event)Model;
                    if (eventModel.CoverImage != null)
                        images.Add(eventModel.CoverImage);
                    if (eventModel.Images != null)
                        images.AddRange(eventModel.Images);
                    break;
                case EntityType.TrackedRide:
                    RideRecording rideModel = (RideRecording)Model;
                    if (rideModel.Images != null)
                        images.AddRange(rideModel.Images);
                    break;
                case EntityType.Waypoint:
                    Waypoint waypointModel = (Waypoint)Model;
                    if (!String.IsNullOrEmpty(waypointModel.ImageFile))
                        images.Add(new ImageModel { ImageUrl = waypointModel.ImageFile });
                    break;
            }

            return images;
        }

        /// <summary>
        /// Expects ActivityFeedItem, its CommunityContent and SharedByRiderInfo to be non-null.
        /// SharedByRiderInfo is only set when PopulateFromFeedItem found a model.
        /// </summary>
        public void UpdateFeedItem()
        {
            ActivityFeedItem.Guid = this.Guid;
            ActivityFeedItem.Name = this.Name;
            ActivityFeedItem.Description = this.Description;
            ActivityFeedItem.CommunityContent.LikeValue = this.IsLikedByUser ? LikeType.Like : LikeType.None;

            //we are not planning on supporting dis-likes so making sure we do not send anything different than a like
            var likes = new Like
            {
                Type = LikeType.Like,
                Count = this.Likes
            };

            // Replaces the whole Likes list with a single entry holding the current count, so
            // reading the item back through PopulateFromFeedItem yields the same Likes value.
            ActivityFeedItem.CommunityContent.Likes = new List<Like> { likes };

            // A null Rating keeps whatever ratings the feed item already had.
            if (this.Rating != null)
            {
                ActivityFeedItem.CommunityContent.Ratings = this.Rating;
            }

            ActivityFeedItem.SharedByName = this.SharedByRiderInfo.Name;
            ActivityFeedItem.RiderId = this.SharedByRiderInfo.RiderId;
            ActivityFeedItem.CreationDate = this.SharedOnDate;

            ActivityFeedItem.CommunityContent.LikeValue = this.IsLikedByUser ? LikeType.Like : LikeType.None;
        }

        private void AssignModel()
        {
            // Both values come from the stored feed item, and GetImages needs them to agree on the
            // entity's type.
            Model = ActivityFeedItem.GetModel();
            EntityType = ActivityFeedItem.GetEntityType();
        }
    }
}
