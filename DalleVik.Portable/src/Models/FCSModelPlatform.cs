/*
 * Models which named features a vehicle model's platform has, and answers whether a feature is
 * enabled. The platform asks each of its items in turn, and each item answers from its own feature
 * list.
 */
using System.Collections.Generic;
using System.Linq;

namespace DalleVik.Portable.Models
{
    /// <summary>The features (FCS) a vehicle model's platform offers; the first item is the vehicle's own.</summary>
    public class FCSModelPlatform
    {
        public List<FCSModelPlatformItem> Items { get; set; } = new List<FCSModelPlatformItem>();

        /// <summary>
        /// True if any item has the feature available, not only the first; null or empty Items
        /// gives false.
        /// </summary>
        public bool IsFeatureEnabled(string featureName) => Items?.Any(item => item.IsFeatureAvailable(featureName)) == true;
    }

    public class FCSModelPlatformItem
    {
        public string Name { get; set; }

        public List<FCSFeature> Features { get; set; } = new List<FCSFeature>();

        public bool IsFeatureAvailable(string featureName)
        {
            // Names must match exactly, including case. A listed feature with IsAvailable false
            // does not count, and among duplicates any available one is enough.
            return Features?.Any(f => f.Name == featureName && f.IsAvailable) == true;
        }
    }

    /// <summary>The server's form of FCSModelPlatform.</summary>
    public class FCSModelPlatformDto
    {
        public List<FCSModelPlatformItem> Items { get; set; }

        public FCSModelPlatform ConvertToFCSModelPlatform()
        {
            // Null Items becomes an empty list, so the model always starts with a non-null item
            // list.
            return new FCSModelPlatform { Items = Items ?? new List<FCSModelPlatformItem>() };
        }
    }
}
