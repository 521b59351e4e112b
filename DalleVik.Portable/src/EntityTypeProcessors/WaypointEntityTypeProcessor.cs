/*
 * Describes the Waypoint entity type with the places tab icon file and WaypointDrawerViewModel as
 * drawer type. Overlay and marketing names both evaluate to "Waypoint". Models are recognised by
 * runtime type.
 */
using System;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;

namespace DalleVik.Portable.EntityTypeProcessors
{
    public class WaypointEntityTypeProcessor : IEntityTypeProcessor
    {
        public EntityType EntityTypeByModel => EntityType.Waypoint;

        public string IconName => "IconTabsPlaces.png";

        public Type MapDrawerType => typeof(WaypointDrawerViewModel);

        public string OverlayName => typeof(Waypoint).Name;

        public string MarketingName => nameof(Waypoint);

        public bool CanHandleModel(ModelBase model)
        {
            return model is Waypoint;
        }

        public bool CanHandleType(EntityType entityType)
        {
            return entityType == EntityType.Waypoint;
        }

        /// <summary>
        /// Unchecked cast: a non-Waypoint model throws InvalidCastException and null throws on
        /// reading Description.
        /// </summary>
        public void PopulateActivityListItemFromModel(ActivityListItem item, ModelBase model)
        {
            item.Description = ((Waypoint)model).Description;
            item.EntityType = EntityType.Waypoint;
        }
    }
}
