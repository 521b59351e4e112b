using System;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;

namespace DalleVik.Portable.EntityTypeProcessors
{
    /// <summary>
    /// Describes one kind of map entity: how it is named, drawn and listed.
    /// </summary>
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
