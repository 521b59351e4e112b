/*
 * Identifies CommunityItem entities. It matches EntityType.CommunityItem and models whose runtime
 * type is ActivityFeedItem or derives from it. It also supplies the community tab icon file and
 * the literal marketing name "Community Item".
 */
using System;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;

namespace DalleVik.Portable.EntityTypeProcessors
{
    public class CommunityItemEntityTypeProcessor : IEntityTypeProcessor
    {
        public EntityType EntityTypeByModel => EntityType.CommunityItem;

        public string IconName => "IconTabsCommunity.png";

        public Type MapDrawerType => throw new NotImplementedException();

        public string OverlayName => throw new NotImplementedException();

        public string MarketingName => "Community Item";

        /// <summary>
        /// An is-check, so subclasses of ActivityFeedItem match too and null does not.
        /// </summary>
        public bool CanHandleModel(ModelBase model)
        {
            return model is ActivityFeedItem;
        }

        public bool CanHandleType(EntityType entityType)
        {
            return entityType == EntityType.CommunityItem;
        }

        public void PopulateActivityListItemFromModel(ActivityListItem item, ModelBase model)
        {
            throw new NotImplementedException();
        }
    }
}
