/*
 * Maps a model to its EntityType, and an entity type or model to its map drawer type. Gives an
 * entity type's overlay, icon and marketing names, and builds a child activity list item under a
 * parent.
 */
using System;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;

namespace DalleVik.Portable
{
    public interface IEntityTypeProcessorService
    {
        EntityType GetEntityTypeByModel(ModelBase model);
        Type GetMapDrawerType(EntityType entityType);
        Type GetMapDrawerType(ModelBase model);
        string GetOverlayName(EntityType entityType);
        string GetIconName(EntityType entityType);
        string GetMarketingName(EntityType entityType);
        ActivityListItem CreateChildActivityListItemFromModel(ActivityListItem parent, ModelBase childModel);
    }
}
