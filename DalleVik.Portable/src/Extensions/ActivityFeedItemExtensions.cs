/*
 * Looks at the Content of an ActivityFeedItem to find which of its six entity slots is filled,
 * then reports that entity in one of three forms: as a type, as the ModelBase instance itself, or
 * as an EntityType value. All three methods test the slots in the same order: tracked ride,
 * planned ride, waypoint, collection, geofence, event. So when more than one slot is set, they all
 * agree on the first non-null one. A null Content, or all slots empty, yields null or
 * EntityType.Unknown.
 */
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using System;

namespace DalleVik.Portable.Extensions
{
    public static class ActivityFeedItemExtensions
    {
        /// <summary>
        /// Returns the type for the first filled slot, and PlannedRide maps to
        /// Models.V2.PlannedRide. Calling this on a null item throws NullReferenceException when
        /// Content is read, as do the other two methods.
        /// </summary>
        public static Type GetModelType(this ActivityFeedItem activityFeedItem)
        {
            if (activityFeedItem.Content == null)
                return null;

            if (activityFeedItem.Content.TrackedRide != null)
                return typeof(RideRecording);

            if (activityFeedItem.Content.PlannedRide != null)
                return typeof(Models.V2.PlannedRide);

            if (activityFeedItem.Content.Waypoint != null)
                return typeof(Waypoint);

            if (activityFeedItem.Content.Collection != null)
                return typeof(Collection);

            if (activityFeedItem.Content.Geofence != null)
                return typeof(Geofence);

            if (activityFeedItem.Content.Event != null)
                return typeof(Event);

            return null;
        }
        /// <summary>
        /// Returns the slot's own object typed as ModelBase, so callers that need the concrete type
        /// can pair it with GetModelType, which checks the same order.
        /// </summary>
        public static ModelBase GetModel(this ActivityFeedItem activityFeedItem)
        {
            if (activityFeedItem.Content == null)
                return null;

            if (activityFeedItem.Content.TrackedRide != null)
                return activityFeedItem.Content.TrackedRide;

            if (activityFeedItem.Content.PlannedRide != null)
                return activityFeedItem.Content.PlannedRide;

            if (activityFeedItem.Content.Waypoint != null)
                return activityFeedItem.Content.Waypoint;

            if (activityFeedItem.Content.Collection != null)
                return activityFeedItem.Content.Collection;

            if (activityFeedItem.Content.Geofence != null)
                return activityFeedItem.Content.Geofence;

            if (activityFeedItem.Content.Event != null)
                return activityFeedItem.Content.Event;

            return null;
        }
        /// <summary>
        /// Never returns null: an empty item maps to EntityType.Unknown, so callers can switch on
        /// the result directly.
        /// </summary>
        public static EntityType GetEntityType(this ActivityFeedItem activityFeedItem)
        {
            if (activityFeedItem.Content == null)
                return EntityType.Unknown;

            if (activityFeedItem.Content.TrackedRide != null)
                return EntityType.TrackedRide;

            if (activityFeedItem.Content.PlannedRide != null)
                return EntityType.PlannedRide;

            if (activityFeedItem.Content.Waypoint != null)
                return EntityType.Waypoint;

            if (activityFeedItem.Content.Collection != null)
                return EntityType.Collection;

            if (activityFeedItem.Content.Geofence != null)
                return EntityType.Geofence;

            if (activityFeedItem.Content.Event != null)
                return EntityType.Event;

            return EntityType.Unknown;
        }
    }
}
