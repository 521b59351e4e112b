/*
 * Selectable option: a title, a helmet behavior value and a selected flag.
 */
namespace DalleVik.Portable.Models
{
    public class HelmetBehavior
    {
        public string Title { get; set; }

        public HelmetBehaviorsEnum Behavior { get; set; }
        public bool IsSelected { get; set; }
    }
}
