
/*
 * Holds a title and a url as strings. It copies both into a new or existing instance, and since
 * strings are immutable, the copy shares no mutable state with the source.
 */
namespace DalleVik.Portable.Models
{
    public class VehicleResource : ICloneable<VehicleResource>
    {
        public string Title { get; set; }

        public string Url { get; set; }

        public VehicleResource Clone()
        {
            var clone = new VehicleResource();
            PopulateClone(clone);

            return clone;
        }

        public void PopulateClone(VehicleResource clone)
        {
            clone.Title = Title;
            clone.Url = Url;
        }
    }
}
