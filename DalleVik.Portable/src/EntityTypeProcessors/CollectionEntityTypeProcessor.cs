/*
 * Describes the Collection entity type through IEntityTypeProcessor: a tab icon file,
 * CollectionDrawerViewModel as drawer type, and overlay and marketing names that both evaluate to
 * "Collection". It recognises models by runtime type and fills an ActivityListItem from them.
 */
using System;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;

namespace DalleVik.Portable.EntityTypeProcessors
{
    public class CollectionEntityTypeProcessor : IEntityTypeProcessor
    {
        public EntityType EntityTypeByModel => EntityType.Collection;

        public string IconName => "IconTabsCollections.png";

        public Type MapDrawerType => typeof(CollectionDrawerViewModel);

        public string OverlayName => typeof(Collection).Name;

        public string MarketingName => nameof(Collection);

        public bool CanHandleModel(ModelBase model)
        {
            return model is Collection;
        }

        public bool CanHandleType(EntityType entityType)
        {
            return entityType == EntityType.Collection;
        }

        /// <summary>
        /// Casts without checking, so a model other than Collection throws InvalidCastException;
        /// call CanHandleModel first.
        /// </summary>
        public void PopulateActivityListItemFromModel(ActivityListItem item, ModelBase model)
        {
            item.Description = ((Collection)model).Description;
            item.EntityType = EntityType.Collection;
        }
    }
}
