/*
 * Describes the PlannedRide entity type with the routes tab icon file, PlannedRideDrawerViewModel
 * as drawer type and the RouteText string resource as marketing name. Models are recognised by
 * runtime type and copied into an ActivityListItem.
 */
using System;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.V2;
using PlannedRide = DalleVik.Portable.Models.V2.PlannedRide;
using DalleVik.Portable.PageModels;

namespace DalleVik.Portable.EntityTypeProcessors
{
    public class PlannedRideEntityTypeProcessor : IEntityTypeProcessor
    {
        public EntityType EntityTypeByModel => EntityType.PlannedRide;
        public string IconName => "IconTabsRoutes.png";
        public Type MapDrawerType => typeof(PlannedRideDrawerViewModel);
        public string OverlayName => nameof(PlannedRide);
        public string MarketingName => StringResources.RouteText;

        public bool CanHandleModel(ModelBase model)
        {
            return model is PlannedRide;
        }

        public bool CanHandleType(EntityType entityType)
        {
            return entityType == EntityType.PlannedRide;
        }

        public void PopulateActivityListItemFromModel(ActivityListItem item, ModelBase model)
        {
            // Unchecked cast: a model that is not the V2 PlannedRide throws InvalidCastException.
            item.Description = ((PlannedRide)model).Description;
            item.EntityType = EntityType.PlannedRide;
        }
    }
}
