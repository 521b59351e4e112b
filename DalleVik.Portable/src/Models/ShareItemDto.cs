/*
 * Converts a ShareItem to and from its JSON shape. The constructor copies the fields out and
 * writes the enum as its name. ToShareItem rebuilds the model and parses that name back. A null
 * owner or date is left out of the JSON.
 */
using Newtonsoft.Json;

namespace DalleVik.Portable.Models
{
    public class ShareItemDto
    {
        public ShareItemDto() { }
        public ShareItemDto(ShareItem shareItem)
        {
            Type = shareItem.Type.ToString();
            Id = shareItem.Id;
            OwnerRiderId = shareItem.OwnerRiderId;
            ModificationDate = shareItem.ModificationDate;
        }

        [JsonProperty(PropertyName = "entityType")]
        public string Type { get; set; }

        [JsonProperty(PropertyName = "id")]
        public System.Guid Id { get; set; }

        [JsonProperty(PropertyName = "ownerRiderId", NullValueHandling = NullValueHandling.Ignore)]
        public string OwnerRiderId { get; set; }

        [JsonProperty(PropertyName = "modificationDate", NullValueHandling = NullValueHandling.Ignore)]
        public System.DateTime? ModificationDate { get; set; }
        public ShareItem ToShareItem()
            {
            // If Type is null or matches no member, TryParse returns false and convertedType keeps
            // the enum's default value instead of throwing.
            System.Enum.TryParse<EntityType>(Type, out var convertedType);
            return new ShareItem
            {
                Type = convertedType                ,
                Id = Id,
                OwnerRiderId = OwnerRiderId,
                ModificationDate = ModificationDate
            };
        }
    }
}
