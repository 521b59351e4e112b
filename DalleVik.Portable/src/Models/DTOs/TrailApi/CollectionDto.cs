/*
 * Maps a collection model to and from its JSON form for the trail server, and extends that mapping
 * for events. The model constructor copies fields out and ToCollection copies them back.
 * ToCollection creates its target through the virtual CreateCollection, so EventDto.ToEvent can
 * cast that result to Event and then add its own fields. Events carry their pictures as plain URL
 * strings: outbound only each image's ImageUrl is kept, and inbound each image is rebuilt with
 * that URL as both image and thumbnail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace DalleVik.Portable.Models.DTOs.TrailApi
{
    /// <summary>A collection as the trail server keeps it. A null model gives an empty DTO.</summary>
    public class CollectionDto
    {
        public CollectionDto()
        {
        }

        public CollectionDto(Collection collection)
        {
            if (collection == null)
            {
                return;
            }

            Id = collection.Guid;
            Name = collection.Name;
            Description = collection.Description;
            RiderId = collection.RiderId;
            AppSku = collection.AppSku;
            // ToList gives the DTO a list of its own rather than the model's list; a model with
            // null Items leaves Items null here, and ToCollection turns that back into an empty
            // list.
            Items = collection.Items?.ToList();
            // The coordinate is flattened into two numbers and ToCollection rebuilds it from only
            // those two, so a coordinate's Elevation does not survive the round trip.
            Latitude = collection.GeoCoordinate.Latitude;
            Longitude = collection.GeoCoordinate.Longitude;
            // The server fields are not nullable, so a missing creation or modification date is
            // sent as DateTime.MinValue; DeletionDate stays nullable and is copied as is.
            CreationDate = collection.CreationDate.GetValueOrDefault();
            ModificationDate = collection.LastModifiedDate.GetValueOrDefault();
            DeletionDate = collection.DeletionDate;
        }

        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("riderId")]
        public string RiderId { get; set; }

        [JsonProperty("appSku")]
        public AppSku AppSku { get; set; }

        [JsonProperty("items")]
        public List<CollectionItem> Items { get; set; }

        [JsonProperty("latitude")]
        public double Latitude { get; set; }

        [JsonProperty("longitude")]
        public double Longitude { get; set; }

        [JsonProperty("creationDate")]
        public DateTime CreationDate { get; set; }

        [JsonProperty("modificationDate")]
        public DateTime ModificationDate { get; set; }

        [JsonProperty("deletionDate")]
        public DateTime? DeletionDate { get; set; }

        /// <summary>
        /// A null Items comes back as an empty list, so a model built here never holds a null item
        /// list.
        /// </summary>
        public virtual Collection ToCollection()
        {
            var collection = CreateCollection();
            collection.Guid = Id;
            collection.Name = Name;
            collection.Description = Description;
            collection.RiderId = RiderId;
            collection.AppSku = AppSku;
            collection.Items = Items ?? new List<CollectionItem>();
            collection.GeoCoordinate = new GeoCoordinate(Latitude, Longitude);
            collection.CreationDate = CreationDate;
            collection.LastModifiedDate = ModificationDate;
            collection.DeletionDate = DeletionDate;
            return collection;
        }

        /// <summary>
        /// EventDto overrides this to return an Event, and ToEvent's cast depends on it: an
        /// override must return the model type its subclass later casts to.
        /// </summary>
        protected virtual Collection CreateCollection()
        {
            return new Collection();
        }
    }

    /// <summary>An event: a collection with dates, place and pictures, the pictures by address.</summary>
    public class EventDto : CollectionDto
    {
        public EventDto()
        {
        }

        /// <summary>
        /// base(model) runs first and also returns early on null, so a null event leaves both the
        /// collection fields and the event fields at their defaults.
        /// </summary>
        public EventDto(Event model) : base(model)
        {
            if (model == null)
            {
                return;
            }

            StartDate = model.StartDate;
            EndDate = model.EndDate;
            Url = model.URL;
            Address = model.Address;
            CreatedByName = model.CreatedByName;
            Visibility = model.Visibility;
            EventType = model.EventType;
            RideTypes = model.RideTypes;
            CoverImageUrl = model.CoverImage?.ImageUrl;
            // Images without an ImageUrl are dropped: three images with one lacking a URL give two
            // strings. Null Images gives null ImageUrls.
            ImageUrls = model.Images?.Select(i => i.ImageUrl).Where(u => u != null).ToList();
            TotalDistanceInMeters = model.TotalDistanceInMeters;
            AssociatedCommunityPostId = model.AssociatedCommunityPostId;
        }

        [JsonProperty("startDate")]
        public DateTime StartDate { get; set; }

        [JsonProperty("endDate")]
        public DateTime? EndDate { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }

        [JsonProperty("address")]
        public Address Address { get; set; }

        [JsonProperty("createdByName")]
        public string CreatedByName { get; set; }

        [JsonProperty("visibility")]
        public EventVisibility Visibility { get; set; }

        [JsonProperty("eventType")]
        public EventType EventType { get; set; }

        [JsonProperty("rideTypes")]
        public AppSku[] RideTypes { get; set; }

        [JsonProperty("coverImageUrl")]
        public string CoverImageUrl { get; set; }

        [JsonProperty("imageUrls")]
        public List<string> ImageUrls { get; set; }

        [JsonProperty("totalDistanceInMeters")]
        public double? TotalDistanceInMeters { get; set; }

        [JsonProperty("associatedCommunityPostId")]
        public Guid? AssociatedCommunityPostId { get; set; }

        public Event ToEvent()
        {
            // The cast succeeds because CreateCollection is overridden below to create an Event.
            var model = (Event)ToCollection();
            model.StartDate = StartDate;
            model.EndDate = EndDate;
            model.URL = Url;
            model.Address = Address;
            model.CreatedByName = CreatedByName;
            model.Visibility = Visibility;
            model.EventType = EventType;
            model.RideTypes = RideTypes;
            // Only the URL travels, so the thumbnail is set to the full image URL as well; a null
            // CoverImageUrl keeps CoverImage null.
            model.CoverImage = CoverImageUrl == null ? null : new ImageModel { ImageUrl = CoverImageUrl, ThumbnailUrl = CoverImageUrl };
            // Unlike the outbound direction, a null ImageUrls becomes an empty list rather than
            // null.
            model.Images = ImageUrls?.Select(u => new ImageModel { ImageUrl = u, ThumbnailUrl = u }).ToList() ?? new List<ImageModel>();
            model.TotalDistanceInMeters = TotalDistanceInMeters;
            model.AssociatedCommunityPostId = AssociatedCommunityPostId;
            return model;
        }

        protected override Collection CreateCollection()
        {
            return new Event();
        }
    }
}
