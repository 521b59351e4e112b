/*
 * Maps models and EntityType values to per-type data such as icon name, map drawer type, overlay
 * name and marketing name. It asks a fixed, ordered list of processors and uses the first one that
 * claims the input. Child activity list items copy sharing details from their parent, and the
 * processor matching the child model fills in the type-specific fields.
 */
using DalleVik.Portable.EntityTypeProcessors;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DalleVik.Portable.Services
{
	public class EntityTypeProcessorService : IEntityTypeProcessorService
	{
		private IEnumerable<IEntityTypeProcessor> entityTypeProcessors;

		public EntityTypeProcessorService()
		{
			var waypointProcessor = new WaypointEntityTypeProcessor();
			var plannedProcessor = new PlannedRideEntityTypeProcessor();
			var trackedProcessor = new TrackedRideEntityTypeProcessor();
			var geofenceProcessor = new GeofenceEntityTypeProcessor();
			var collectionProcessor = new CollectionEntityTypeProcessor();
			var eventProcessor = new EventEntityTypeProcessor();
			var communityProcessor = new CommunityItemEntityTypeProcessor();
			var unknownProcessor = new UnknownEntityTypeProcessor();

			// Order matters because lookups take the first match; unknownProcessor is last, so it
			// only gets inputs the others reject. The event processor is placed before the
			// collection processor here, not in construction order.
			this.entityTypeProcessors = new List<IEntityTypeProcessor>()
			{
				waypointProcessor,
				plannedProcessor,
				trackedProcessor,
				geofenceProcessor,
				eventProcessor,
				collectionProcessor,
				communityProcessor,
				unknownProcessor
			};
		}

		public EntityType GetEntityTypeByModel(ModelBase model)
		{
			// If no processor matches, FirstOrDefault gives null and reading the property throws
			// NullReferenceException; the same holds for the type lookups below.
			return this.entityTypeProcessors.FirstOrDefault(p => p.CanHandleModel(model)).EntityTypeByModel;
		}

		public string GetIconName(EntityType entityType)
		{
			return this.entityTypeProcessors.FirstOrDefault(p => p.CanHandleType(entityType)).IconName;
		}

		public Type GetMapDrawerType(EntityType entityType)
		{
			return this.entityTypeProcessors.FirstOrDefault(p => p.CanHandleType(entityType)).MapDrawerType;
		}

		public Type GetMapDrawerType(ModelBase model)
		{
			// The drawer is chosen by the processor that handles the resolved type, which can
			// differ from the one that matched the model.
			EntityType entityType = this.GetEntityTypeByModel(model);
			return this.GetMapDrawerType(entityType);
		}

		public string GetOverlayName(EntityType entityType)
		{
			return this.entityTypeProcessors.FirstOrDefault(p => p.CanHandleType(entityType)).OverlayName;
		}

		public string GetMarketingName(EntityType entityType)
		{
			return this.entityTypeProcessors.FirstOrDefault(p => p.CanHandleType(entityType)).MarketingName;
		}

		public ActivityListItem CreateChildActivityListItemFromModel(ActivityListItem parent, ModelBase childModel)
		{
			// The item reuses the parent's Guid and sharing info, while Name and Model come from
			// the child.
			var item = new ActivityListItem
			{
				Guid = parent.Guid,
				ParentEventGuid = parent.Model is DalleVik.Portable.Models.Event ev ? ev.Guid : new Guid?(),
				Name = childModel.Name,
				SharedByRiderInfo = parent.SharedByRiderInfo,
				SharedOnDate = parent.SharedOnDate,
				Model = childModel
			};

			// The processor is picked by the child model, not the parent, so the child's type
			// decides the extra fields.
			IEntityTypeProcessor processor = this.entityTypeProcessors.FirstOrDefault(p => p.CanHandleModel(childModel));
			processor.PopulateActivityListItemFromModel(item, childModel);

			return item;
		}
	}
}
