/*
 * Wraps one activity feed item, set once in the constructor and read-only afterwards.
 */
namespace DalleVik.Portable.Models.Messages
{
    public class DeletePostMessage
    {
        public DeletePostMessage(ActivityFeedItem feedItem)
        {
            FeedItem = feedItem;
        }

        public ActivityFeedItem FeedItem { get; private set; }
    }
}
