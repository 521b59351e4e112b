using System.Collections.Generic;

namespace DalleVik.Portable.Models.Messages
{
    /// <summary>
    /// Represents a push notification message with click action. Shows the activity feed item by id
    /// </summary>
    public class ShowActivityFeedItemMessage
    {
        /// <summary>
        /// This form leaves FeedItem and Models null, and handlers must allow for both.
        /// </summary>
        public ShowActivityFeedItemMessage()
        {
        }

        /// <summary>
        /// models defaults to null, not an empty sequence.
        /// </summary>
        public ShowActivityFeedItemMessage(ActivityFeedItem feedItem, IEnumerable<ModelBase> models = null)
        {
            FeedItem = feedItem;
            Models = models;
        }

        public ActivityFeedItem FeedItem { get; private set; }
        public IEnumerable<ModelBase> Models { get; private set; }
    }
}
