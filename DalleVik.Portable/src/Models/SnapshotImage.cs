/*
 * Holds an image path with its height and width as doubles.
 */
namespace DalleVik.Portable.Models
{
    public class SnapshotImage
    {
        public double ImageHeight { get; set; }

        public string ImagePath { get; set; }

        public double ImageWidth { get; set; }
    }
}
