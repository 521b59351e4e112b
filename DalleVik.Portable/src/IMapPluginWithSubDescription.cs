/*
 * Supplies a read-only secondary description string for a map menu item.
 */
namespace DalleVik.Portable
{
    public interface IMapPluginWithSubDescription
    {
        string MenuItemSubDescription { get; }
    }
}
