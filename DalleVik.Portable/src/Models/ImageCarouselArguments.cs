/*
 * Describes what an image carousel shows: the images, the starting index, a title, whether a close
 * button appears, and an optional async delete callback.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DalleVik.Portable.Models
{
    public class ImageCarouselArguments
    {
        public IEnumerable<ImageModel> Images { get; set; }
        public int Index { get; set; }
        public Func<ImageModel, Task> DeleteAction { get; set; }
        public string Title { get; set; }
        public bool ShowCloseButton { get; set; }
    }
}
