/*
 * Maps an activity feed item between the app model and its JSON form in both directions. Nullable
 * members left unset are dropped from the JSON. The coordinate is stored as separate latitude and
 * longitude, and the bounds are stored as a flat four-number box that ConvertToModel reads back in
 * the same order. The linked content and community content each have their own DTOs, which are
 * built on the way out and converted back on the way in.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace DalleVik.Portable.Models
{
	public class ActivityFeedItemDto : BaseDto
	{
		/// <summary>
		/// A null model returns early, so every member keeps its default and nothing is written to
		/// the JSON.
		/// </summary>
		public ActivityFeedItemDto(ActivityFeedItem model)
		{
			if (model == null)
			{
				return;
			}
			Id = model?.Guid;
			CreationDate = model?.CreationDate;
			ModificationDate = model?.LastModifiedDate;
			DeletionDate = model?.DeletionDate;

			AppSku = model?.AppSku;
			RiderId = model?.RiderId;
			Name = model.Name;
			Description = model?.Description;
			SharedByName = model?.SharedByName;
			RideType = model?.RideType;
			FavoritesCollectionId = model?.FavoritesCollectionId;

			// Coordinate is a nullable struct, so .Value is read only when it is present.
			// Otherwise latitude and longitude stay null and are omitted.
			if (model.Coordinate != null)
			{
				Latitude = model.Coordinate.Value.Latitude;
				Longitude = model.Coordinate.Value.Longitude;
			}

			if (model?.Bounds != null)
			{
				// Stored as [left, top, right, bottom], the order ConvertToModel reads the values
				// back in.
				BoundingBox = new List<double>
				{
					model.Bounds.Left,
					model.Bounds.Top,
					model.Bounds.Right,
					model.Bounds.Bottom
				};
			}

			if (model?.Content != null)
			{
				Content = new ActivityLinkedContentObjectDto(model?.Content);
			}

			if (model?.CommunityContent != null)
			{
				CommunityContent = new CommunityContentDto(model?.CommunityContent);
			}
		}

		[Newtonsoft.Json.JsonProperty("name", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public string Name { get; set; }

		[Newtonsoft.Json.JsonProperty("description", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public string Description { get; set; }

		[Newtonsoft.Json.JsonProperty("riderId", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public string RiderId { get; set; }

		[Newtonsoft.Json.JsonProperty("sharedByName", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public string SharedByName { get; set; }

		[Newtonsoft.Json.JsonProperty("appSku", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public AppSku? AppSku { get; set; }

		[Newtonsoft.Json.JsonProperty("latitude", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public double? Latitude { get; set; }

		[Newtonsoft.Json.JsonProperty("longitude", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public double? Longitude { get; set; }

		[Newtonsoft.Json.JsonProperty("boundingBox", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public IEnumerable<double> BoundingBox { get; set; }

		[Newtonsoft.Json.JsonProperty("content", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public ActivityLinkedContentObjectDto Content { get; set; }

		[Newtonsoft.Json.JsonProperty("communityContent", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public CommunityContentDto CommunityContent { get; set; }

		[Newtonsoft.Json.JsonProperty("favoritesCollectionId", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public Guid? FavoritesCollectionId { get; set; }

		[Newtonsoft.Json.JsonProperty("rideType", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public AppSku? RideType { get; set; }


		/// <summary>
		/// Id and AppSku must have values, because .Value on an empty nullable throws
		/// InvalidOperationException.
		/// </summary>
		public ActivityFeedItem ConvertToModel()
		{
			Bounds bounds = null;

			//note that left == lon (1 of 2) and right == lon (2 of 2), which means the bbox will be in the order [left, top, right, bottom] - https://geojson.org/geojson-spec.html#bounding-boxes
			if (BoundingBox != null)
			{
				// Each slot starts at 0.0, so a short array leaves the rest at zero. For example,
				// [10, 50] gives left 10, top 50, right 0 and bottom 0. Any elements after the
				// fourth are ignored.
				var lon1 = 0.0;
				var lat1 = 0.0;
				var lon2 = 0.0;
				var lat2 = 0.0;
				var enumerator = BoundingBox.GetEnumerator();
				if (enumerator.MoveNext())
				{
					lon1 = enumerator.Current;
				}
				if (enumerator.MoveNext())
				{
					lat1 = enumerator.Current;
				}
				if (enumerator.MoveNext())
				{
					lon2 = enumerator.Current;
				}
				if (enumerator.MoveNext())
				{
					lat2 = enumerator.Current;
				}

				bounds = new Bounds(top: lat1, left: lon1, bottom: lat2, right: lon2);
			}

			GeoCoordinate? coordinate = null;
			// A coordinate is built only when both parts are present. A lone latitude or longitude
			// is dropped.
			if (Latitude != null && Longitude != null)
			{
				coordinate = new GeoCoordinate(Latitude.Value, Longitude.Value);				
			}

			AppSku? rideType = null;
			if (RideType != null)
			{
				rideType = RideType.Value;
			}
			// Content and community content are converted only when present. Otherwise they stay
			// null on the model.
			return new ActivityFeedItem
			{
				Guid = this.Id.Value,
				CreationDate = this.CreationDate,
				LastModifiedDate = this.ModificationDate,
				DeletionDate = this.DeletionDate,
				RiderId = this.RiderId,
				AppSku = AppSku.Value,
				SharedByName = SharedByName,
				Name = Name,
				Description = Description,
				Content = Content?.ConvertToModel(),
				CommunityContent = CommunityContent?.ConvertToModel(),
				Coordinate = coordinate,
				Bounds = bounds,
				FavoritesCollectionId = FavoritesCollectionId,
				RideType = rideType
			};
		}
	}
}
