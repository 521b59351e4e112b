/*
 * Holds a Snapshot as a string dictionary with a "size" key ("WxH") and a "url" key, and converts
 * it back. The Snapshot constructor adds both keys, and ToSnapshotImage reads whichever are
 * present. The static helpers map whole lists, treating null input as empty. Unlike SnapshotDto,
 * the map type is not carried.
 */
using System.Collections.Generic;
using System.Linq;

namespace DalleVik.Portable.Models
{
    public class SnapshotImageDictionaryDto : Dictionary<string, string>
    {
        const string Size = "size";
        const string Url = "url";
        const char SplitChar = 'x';

        public SnapshotImageDictionaryDto()
        {
        }
        public SnapshotImageDictionaryDto(Snapshot image)
        {
            // A null image leaves the dictionary empty, which ToSnapshotImage reads back as 0 by 0
            // with an empty URL.
            if (image is null)
            {
                return;
            }
            Add(Size, $"{image.Width.ToString()}{SplitChar}{image.Height.ToString()}");
            Add(Url, image.Url);
        }

        public Snapshot ToSnapshotImage()
        {
            var height = default(double);
            var width = default(double);
            var stringUrl = string.Empty;

            if (ContainsKey(Size))
            {
                // Lowercasing lets "640X480" split as well. Parts after the second are ignored, so
                // "2x3x4" gives width 2 and height 3, and the int casts below drop any fraction.
                var sizes = this[Size].ToLower().Split(SplitChar);
                if (sizes.Length >= 2)
                {
                    height = sizes[1].ToDouble();
                    width = sizes[0].ToDouble();
                }
            }
            
            if (ContainsKey(Url))
                stringUrl = this[Url];

            return new Snapshot { Height = (int)height, Width= (int)width, Url = stringUrl };
        }

        public static List<Snapshot> ToSnapshotImages(List<SnapshotImageDictionaryDto> images)
        {
            var finalImages = new List<Snapshot>();
            if(images != null)
            {
                foreach(var image in images)
                {
                    var finalImage = image.ToSnapshotImage();
                    finalImages.Add(finalImage);
                }
            }
            return finalImages;
        }


        public static List<SnapshotImageDictionaryDto> ToSnapshotImageDictionaryDtoList(IEnumerable<Snapshot> images)
        {
            var finalImages = new List<SnapshotImageDictionaryDto>();
            if (images != null)
            {
                foreach (var image in images.ToList())
                {
                    finalImages.Add(new SnapshotImageDictionaryDto(image));
                }
            }
            return finalImages;
        }
    }
}
