/*
 * Describes the Geofence entity type. It names no icon file, uses GeofenceDrawerViewModel as
 * drawer type, the literal "Geofence" as overlay name and the AreaName string resource as
 * marketing name. Models.Geofence is matched by runtime type.
 */
using System;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;

namespace DalleVik.Portable.EntityTypeProcessors
{
    public class GeofenceEntityTypeProcessor : IEntityTypeProcessor
    {
        public EntityType EntityTypeByModel => EntityType.Geofence;
        public string IconName => string.Empty;
        public Type MapDrawerType => typeof(GeofenceDrawerViewModel);
        public string OverlayName => "Geofence";
        public string MarketingName => StringResources.AreaName;

        public bool CanHandleModel(ModelBase model)
        {
            return model is Models.Geofence;
        }

        public bool CanHandleType(EntityType entityType)
        {
            return entityType == EntityType.Geofence;
        }

        /// <summary>
        /// Unchecked cast: call CanHandleModel first, or a different model type throws
        /// InvalidCastException.
        /// </summary>
        public void PopulateActivityListItemFromModel(ActivityListItem item, ModelBase model)
        {
            item.Description = ((Models.Geofence)model).Description;
            item.EntityType = EntityType.Geofence;
        }
    }
}
