/*
 * A plain image description holding a URL, style, scenery, title and description, with no change
 * notification. Clone creates an instance and PopulateClone copies all five strings. Because
 * strings are immutable, the copy is independent.
 */
using System;

namespace DalleVik.Portable.Models
{
    public class ImageWithMetaData : ICloneable<ImageWithMetaData>
    {
        public string Url { get; set; }
        public string ImageStyle { get; set; }
        public string Scenery { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }

        #region ICloneable<ImageWithMetaData>

        public ImageWithMetaData Clone()
        {
            var clone = new ImageWithMetaData();
            PopulateClone(clone);
            return clone;
        }

        public void PopulateClone(ImageWithMetaData clone)
        {
            clone.Url = this.Url;
            clone.ImageStyle = this.ImageStyle;
            clone.Scenery = this.Scenery;
            clone.Title = this.Title;
            clone.Description = this.Description;
        }

        #endregion
    }
}
