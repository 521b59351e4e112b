/*
 * Describes the Event entity type: it shares the community tab icon file, uses
 * EventDrawerViewModel as drawer type and evaluates both overlay and marketing names to "Event".
 * Models are recognised by runtime type.
 */
using System;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;

namespace DalleVik.Portable.EntityTypeProcessors
{
    public class EventEntityTypeProcessor : IEntityTypeProcessor
    {
        public EntityType EntityTypeByModel => EntityType.Event;
        public string IconName => "IconTabsCommunity.png";
        public Type MapDrawerType => typeof(EventDrawerViewModel);
        public string OverlayName => typeof(Event).Name;
        public string MarketingName => nameof(Event);

        public bool CanHandleModel(ModelBase model)
        {
            return model is Event;
        }

        public bool CanHandleType(EntityType entityType)
        {
            return entityType == EntityType.Event;
        }

        /// <summary>
        /// Unchecked cast: a non-Event model throws InvalidCastException and null throws on reading
        /// Description.
        /// </summary>
        public void PopulateActivityListItemFromModel(ActivityListItem item, ModelBase model)
        {
            item.Description = ((Event)model).Description;
            item.EntityType = EntityType.Event;
        }
    }
}
