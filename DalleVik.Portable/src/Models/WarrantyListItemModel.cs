/*
 * Holds a title and a description string, with no behavior.
 */
namespace DalleVik.Portable.Models
{
    public class WarrantyListItemModel
    {
        public string Title { get; set; }
        public string Description { get; set; }
    }
}
