/*
 * Keeps one mirror object for each MapOverlay in an observed collection and hit-tests map features
 * across those mirrors; subclasses supply each mirror through CreateOverlayMirror. Only mirrors
 * that implement IOverlayMirrorWithDetectableFeatures take part in detection.
 */
namespace DalleVik.Portable.Map.Mapbox
{
	using System.Collections.Generic;
	using System.Linq;
	using DalleVik.Portable.Extensions;
	using DalleVik.Portable.Models;

	public abstract class OverlayCollectionMirror : ObservableCollectionMirror<MapOverlay>
	{
		protected readonly IMapbox mapAdapter;

		protected OverlayCollectionMirror(IMapbox mapAdapter)
		{
			this.mapAdapter = mapAdapter;
		}

		/// <summary>
		/// Sealed so that every item mirror comes from CreateOverlayMirror.
		/// </summary>
		sealed protected override IMirror CreateItemMirror(MapOverlay overlay)
		{
			return CreateOverlayMirror(overlay);
		}
		
		protected abstract IOverlayMirror CreateOverlayMirror(MapOverlay overlay);

		public MapFeature DetectFeature(ILatLon position, string excludedFeatureId = "")
		{
			// Mirrors are tried from the highest z-order down, so the topmost overlay's feature
			// wins. A feature with a null or empty id is returned as is. A feature whose id equals
			// excludedFeatureId is skipped, and the search moves on to the next mirror.
			var sortedOverlayItemMirrors =
				from item in ItemMirrors.OfType<IOverlayMirrorWithDetectableFeatures>()
				let ozOrderThisMap = item.HighestZOrder()
				orderby ozOrderThisMap descending
				select item;

			foreach (var itemMirror in sortedOverlayItemMirrors)
			{
				var feature = itemMirror.DetectFeature(position);

				if (feature != null)
				{
					if (string.IsNullOrEmpty(feature.FeatureId) ||
						feature.FeatureId != excludedFeatureId)
					{
						return feature;
					}
				}
			}

			return null;
		}

		public IEnumerable<string> DetectTrackedRideFeaturesInRect(double x, double y, double width, double height)
		{
			// Handles are matched by substring, so any handle that contains this text is included.
			// Ids from all matching mirrors are collected, and when nothing matches the result is
			// an empty list.
			const string overlayName = "RideRecording";

			var results = new List<string>();
			var matchingItemMirrors =
				from item in ItemMirrors.OfType<IOverlayMirrorWithDetectableFeatures>()
				where item.OverlayHandle.Contains(overlayName)
				select item;

			foreach (var itemMirror in matchingItemMirrors)
			{
				var recordedTripFeatures = itemMirror.DetectTrackedRideFeaturesInsideRect(x, y, width, height);

				if (recordedTripFeatures.Any())
				{
					results.AddRange(recordedTripFeatures);
				}
			}

			return results;
		}

		public bool DetectControlPointFeaturesInRect(ILatLon position, float radius)
		{
			const string overlayName = "PlannedRide";

			var matchingItemMirrors =
				from item in ItemMirrors.OfType<IOverlayMirrorWithDetectableFeatures>()
				where item.OverlayHandle.Contains(overlayName)
			select item;

			// Returns true at the first mirror that finds any control point within radius of
			// position.
			foreach (var itemMirror in matchingItemMirrors)
			{
				var features = itemMirror.DetectControlPointFeaturesInsideRect(position, radius);

				if (features.Any())
				{
					return true;
				}
			}

			return false;
		}

		public MapFeature DetectVisibleTrailSystemFeatures(ILatLon position)
		{
			const string overlayName = "TrailSystem";

			var matchingItemMirrors =
				from item in ItemMirrors.OfType<IOverlayMirrorWithDetectableFeatures>()
				where item.OverlayHandle.Contains(overlayName)
				select item;

			// Unlike DetectFeature, mirrors are tried in collection order, with no z-order sort
			// and no exclusion.
			foreach (var itemMirror in matchingItemMirrors)
			{
				var feature = itemMirror.DetectFeature(position);

				if (feature != null)
				{
					return feature;
				}
			}

			return null;
		}
	}
}
