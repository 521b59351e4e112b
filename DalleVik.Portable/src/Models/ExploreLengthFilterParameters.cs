/*
 * Holds a minimum and maximum length bound for an explore filter.
 */
namespace DalleVik.Portable.Models
{
    public class ExploreLengthFilterParameters
    {
        public double MinValue { get; set; }

        public double MaxValue { get; set; }
    }
}
