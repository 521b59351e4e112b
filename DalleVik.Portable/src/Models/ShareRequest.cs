/*
 * Describes a share: campaign, channel, feature and tags, titles and description, and the
 * ShareItem entries being shared.
 */
using System.Collections.Generic;

namespace DalleVik.Portable.Models
{
    public class ShareRequest
    {
        public string Campaign { get; set; }
        public string Channel { get; set; }
        public string Feature { get; set; }
        public IEnumerable<string> Tags { get; set; }
        public string Title { get; set; }
        public string PublicDisplayTitle { get; set; }
        public string Description { get; set; }
        public IEnumerable<ShareItem> SharedItems { get; set; }
    }
}
