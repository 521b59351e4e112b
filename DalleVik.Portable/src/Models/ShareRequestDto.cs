/*
 * Maps a ShareRequest to its JSON body and back. The constructor copies each field, turning Tags
 * into an array and each shared item into a ShareItemDto. ToShareRequest reverses this, converting
 * the items through ShareItemDto.ToShareItem. Any null field is omitted from the JSON, and null
 * collections stay null in both directions.
 */
using System.Linq;
using Newtonsoft.Json;

namespace DalleVik.Portable.Models
{
    public class ShareRequestDto
    {
        [JsonProperty(PropertyName = "campaign", NullValueHandling = NullValueHandling.Ignore)]
        public string Campaign { get; set; }
        [JsonProperty(PropertyName = "channel", NullValueHandling = NullValueHandling.Ignore)]
        public string Channel { get; set; }
        [JsonProperty(PropertyName = "feature", NullValueHandling = NullValueHandling.Ignore)]
        public string Feature { get; set; }
        [JsonProperty(PropertyName = "tags", NullValueHandling = NullValueHandling.Ignore)]
        public string[] Tags { get; set; }
        [JsonProperty(PropertyName = "publicDisplayTitle", NullValueHandling = NullValueHandling.Ignore)]
        public string PublicDisplayTitle { get; set; }
        [JsonProperty(PropertyName = "title", NullValueHandling = NullValueHandling.Ignore)]
        public string Title { get; set; }
        [JsonProperty(PropertyName = "description", NullValueHandling = NullValueHandling.Ignore)]
        public string Description { get; set; }
        [JsonProperty(PropertyName = "sharedItems", NullValueHandling = NullValueHandling.Ignore)]
        public ShareItemDto[] SharedItems { get; set; }
        public ShareRequestDto() { }
        public ShareRequestDto(ShareRequest request)
        {
            Campaign = request.Campaign;
            Channel = request.Channel;
            Feature = request.Feature;
            // The null-conditional gives null for a request without tags, and the Ignore setting
            // then drops the key from the JSON rather than writing an empty array.
            Tags =  request.Tags?.ToArray();
            PublicDisplayTitle = request.PublicDisplayTitle;
            Title = request.Title;
            Description = request.Description;
            SharedItems = request.SharedItems?.Select(s => new ShareItemDto(s)).ToArray();
        }

        public ShareRequest ToShareRequest()
        {
            // SharedItems is handed back as an unmaterialised Select, so each ShareItemDto is
            // converted again every time the result is enumerated.
            return new ShareRequest
            {
                Campaign = Campaign,
                Channel = Channel,
                Feature = Feature,
                Tags = Tags,
                PublicDisplayTitle = PublicDisplayTitle,
                Title = Title,
                Description = Description,
                SharedItems = SharedItems?.Select(s=>s.ToShareItem())
            };
        }
    }
}
