using System;
using DalleVik.Portable.PageModels;

namespace DalleVik.Portable.Models
{
    /// <summary>What the app does with one kind of entity: its names, its map drawer and its activity list item.</summary>
    public interface IEntityTypeProcessor
    {
        EntityType EntityTypeByModel { get; }

        string IconName { get; }

        Type MapDrawerType { get; }

        string OverlayName { get; }

        string MarketingName { get; }

        bool CanHandleModel(ModelBase model);

        bool CanHandleType(EntityType entityType);

        void PopulateActivityListItemFromModel(ActivityListItem item, ModelBase model);
    }
}
