/*
 * Holds a name together with a rider id.
 */
namespace DalleVik.Portable.Models
{
    public class SharedByRiderModel
    {
        public string Name { get; set; }
        public string RiderId { get; set; }
    }
}
