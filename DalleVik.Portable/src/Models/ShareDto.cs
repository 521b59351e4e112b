/*
 * Maps shares between the app's Share model and the share server's JSON, with the JSON name set on
 * each property. ShareDto converts in both directions: the model's Guid becomes id and
 * LastModifiedDate becomes modificationDate, and the item list becomes an array of ShareItemDto
 * and back. ShareItemCopyDto reads the server's record of a copied item, and ReshareRequestDto
 * wraps one item for a reshare.
 */
using System;
using System.Linq;
using Newtonsoft.Json;

namespace DalleVik.Portable.Models
{
    /// <summary>A share as the share server keeps it.</summary>
    public class ShareDto
    {
        public ShareDto() { }

        /// <summary>
        /// A null Items or Snapshots on the share stays null here rather than becoming an empty
        /// array.
        /// </summary>
        public ShareDto(Share share)
        {
            Id = share.Guid;
            SharedByName = share.SharedByName;
            RiderId = share.RiderId;
            IsActive = share.IsActive;
            BranchLink = share.BranchLink;
            AppSku = share.AppSku;
            Items = share.Items?.Select(i => new ShareItemDto(i)).ToArray();
            Title = share.Title;
            PublicDisplayTitle = share.PublicDisplayTitle;
            Description = share.Description;
            IsHidden = share.IsHidden;
            // ToArray makes a new array, so later changes to the share's snapshot collection do
            // not reach this DTO; the Snapshot objects themselves are shared.
            Snapshots = share.Snapshots?.ToArray();
            CreationDate = share.CreationDate;
            ModificationDate = share.LastModifiedDate;
            DeletionDate = share.DeletionDate;
        }

        [JsonProperty("id")] public Guid Id { get; set; }
        [JsonProperty("sharedByName")] public string SharedByName { get; set; }
        [JsonProperty("riderId")] public string RiderId { get; set; }
        [JsonProperty("isActive")] public bool IsActive { get; set; }
        [JsonProperty("branchLink")] public string BranchLink { get; set; }
        [JsonProperty("appSku")] public AppSku AppSku { get; set; }
        [JsonProperty("items")] public ShareItemDto[] Items { get; set; }
        [JsonProperty("title")] public string Title { get; set; }
        [JsonProperty("publicDisplayTitle")] public string PublicDisplayTitle { get; set; }
        [JsonProperty("description")] public string Description { get; set; }
        [JsonProperty("isHidden")] public bool IsHidden { get; set; }
        [JsonProperty("snapshots")] public Snapshot[] Snapshots { get; set; }
        [JsonProperty("creationDate")] public DateTime? CreationDate { get; set; }
        [JsonProperty("modificationDate")] public DateTime? ModificationDate { get; set; }
        [JsonProperty("deletionDate")] public DateTime? DeletionDate { get; set; }

        /// <summary>
        /// Items come back as a new List, while Snapshots is assigned as the same array this DTO
        /// holds.
        /// </summary>
        public Share ToShare() => new Share
        {
            Guid = Id, SharedByName = SharedByName, RiderId = RiderId, IsActive = IsActive, BranchLink = BranchLink, AppSku = AppSku,
            Items = Items?.Select(i => i.ToShareItem()).ToList(), Title = Title, PublicDisplayTitle = PublicDisplayTitle,
            Description = Description, IsHidden = IsHidden, Snapshots = Snapshots, CreationDate = CreationDate,
            LastModifiedDate = ModificationDate, DeletionDate = DeletionDate
        };
    }

    /// <summary>The copy the server made of one shared item.</summary>
    public class ShareItemCopyDto
    {
        [JsonProperty("entityType")] public string EntityType { get; set; }
        [JsonProperty("originalId")] public Guid OriginalId { get; set; }
        [JsonProperty("copyId")] public Guid CopyId { get; set; }

        public ShareItemCopy ToShareItemCopy()
        {
            // An unknown or null name leaves type at default(EntityType), the value zero, instead
            // of failing.
            Enum.TryParse<EntityType>(EntityType, out var type);
            return new ShareItemCopy { EntityType = type, OriginalId = OriginalId, CopyId = CopyId };
        }
    }

    public class ReshareRequestDto
    {
        /// <summary>
        /// A request with no item gives a null ShareItem rather than an empty one.
        /// </summary>
        public ReshareRequestDto(ReshareRequest request) => ShareItem = request.ShareItem == null ? null : new ShareItemDto(request.ShareItem);

        [JsonProperty("shareItem")] public ShareItemDto ShareItem { get; set; }
    }
}
