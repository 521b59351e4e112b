/*
 * Holds a vehicle image as received in JSON and turns it into a VehicleImage.
 */
using Newtonsoft.Json;
using System;

namespace DalleVik.Portable.Models
{
    public class VehicleImageDto
    {
        /// <summary>
        /// The JSON "id" maps to ImageId. Because the int fields are not nullable, a missing key
        /// deserialises as 0.
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public int ImageId { get; set; }
        [JsonProperty(PropertyName = "albumId")]
        public int AlbumId { get; set; }
        [JsonProperty(PropertyName = "caption")]
        public string Caption { get; set; }
        [JsonProperty(PropertyName = "published")]
        public bool Published { get; set; }
        [JsonProperty(PropertyName = "creator")]
        public int Creator { get; set; }
        [JsonProperty(PropertyName = "permissions")]
        public int Permissions { get; set; }
        [JsonProperty(PropertyName = "url")]
        public string Url { get; set; }
        [JsonProperty(PropertyName = "original")]
        public string OriginalUrl { get; set; }
        [JsonProperty(PropertyName = "thumbnail")]
        public string Thumbnail { get; set; }
        [JsonProperty(PropertyName = "fileSize")]
        public int FileSize { get; set; }
        [JsonProperty(PropertyName = "source")]
        public string Source { get; set; }
        /// <summary>
        /// CreatedDate is nullable, so an absent or null date stays null and passes on as a null
        /// CreationDate.
        /// </summary>
        [JsonProperty(PropertyName = "createdDate")]
        public DateTime? CreatedDate { get; set; }
        [JsonProperty(PropertyName = "order")]
        public int Order { get; set; }
        [JsonProperty(PropertyName = "hits")]
        public int Hits { get; set; }
        [JsonProperty(PropertyName = "status")]
        public string Status { get; set; }
        [JsonProperty(PropertyName = "parameters")]
        public string Parameters { get; set; }

        /// <summary>
        /// Only album id, caption, creation date, image id, order, thumbnail and URL are carried
        /// over. Published state, creator, permissions, original URL, file size, source, hits,
        /// status and parameters stay on the DTO.
        /// </summary>
        public VehicleImage ConvertToVehicleImage() => new VehicleImage
        {
            AlbumId = AlbumId,
            Caption = Caption,
            CreationDate = CreatedDate,
            ImageId = ImageId,
            Order = Order,
            Thumbnail = Thumbnail,
            Url = Url,
        };
    }
}
