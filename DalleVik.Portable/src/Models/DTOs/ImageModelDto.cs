/*
 * The image service's reply to an upload, read from JSON and turned into an ImageModel; Id becomes
 * the model's Guid.
 */
using System;
using Newtonsoft.Json;

namespace DalleVik.Portable.Models.DTOs
{
    /// <summary>An image as the image service answers an upload.</summary>
    public class ImageModelDto
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("imageUrl")]
        public string ImageUrl { get; set; }

        [JsonProperty("thumbnailUrl")]
        public string ThumbnailUrl { get; set; }

        /// <summary>
        /// Nullable, so a reply without a timestamp passes null through to the model.
        /// </summary>
        [JsonProperty("timestamp")]
        public DateTime? TimeStamp { get; set; }

        public ImageModel ToImageModel() => new ImageModel { Guid = Id, ImageUrl = ImageUrl, ThumbnailUrl = ThumbnailUrl, TimeStamp = TimeStamp };
    }
}
