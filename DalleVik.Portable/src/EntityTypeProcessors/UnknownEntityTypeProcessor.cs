/*
 * Catch-all processor for EntityType.Unknown. Both CanHandle methods return true for any input,
 * null included, every name is empty and MapDrawerType is null. Populating leaves the item
 * untouched.
 */
using System;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;

namespace DalleVik.Portable.EntityTypeProcessors
{
    public class UnknownEntityTypeProcessor : IEntityTypeProcessor
    {
        public EntityType EntityTypeByModel => EntityType.Unknown;
        public string IconName => string.Empty;
        public Type MapDrawerType => null;
        public string OverlayName => string.Empty;
        public string MarketingName => string.Empty;

        public bool CanHandleModel(ModelBase model)
        {
            return true;
        }

        public bool CanHandleType(EntityType entityType)
        {
            return true;
        }

        public void PopulateActivityListItemFromModel(ActivityListItem item, ModelBase model)
        {
        }
    }
}
