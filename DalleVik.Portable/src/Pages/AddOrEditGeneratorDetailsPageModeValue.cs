/*
 * Modes for the generator details page: reading, adding or editing.
 */
namespace DalleVik.Portable.Pages
{
    public enum AddOrEditGeneratorDetailsPageModeValue
    {
        Read,
        Add,
        Edit
    }
}
