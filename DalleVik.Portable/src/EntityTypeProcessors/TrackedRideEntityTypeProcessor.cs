/*
 * Describes the TrackedRide entity type, whose model is RideRecording. It gives the rides tab icon
 * file and RideDrawerViewModel as drawer type. The overlay name evaluates to "RideRecording" and
 * the marketing name comes from a string resource.
 */
using System;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;

namespace DalleVik.Portable.EntityTypeProcessors
{
    public class TrackedRideEntityTypeProcessor : IEntityTypeProcessor
    {
        public EntityType EntityTypeByModel => EntityType.TrackedRide;
        public string IconName => "IconTabsRides.png";
        public Type MapDrawerType => typeof(RideDrawerViewModel);
        public string OverlayName => typeof(RideRecording).Name;
        public string MarketingName => StringResources.TrackedRidesListTrackButton;

        public bool CanHandleModel(ModelBase model)
        {
            return model is RideRecording;
        }

        public bool CanHandleType(EntityType entityType)
        {
            return entityType == EntityType.TrackedRide;
        }

        /// <summary>
        /// Unchecked cast: call CanHandleModel first, since a non-RideRecording model throws
        /// InvalidCastException.
        /// </summary>
        public void PopulateActivityListItemFromModel(ActivityListItem item, ModelBase model)
        {
            item.Description = ((RideRecording)model).Description;
            item.EntityType = EntityType.TrackedRide;
        }
    }
}
