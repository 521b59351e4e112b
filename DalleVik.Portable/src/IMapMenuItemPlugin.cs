/*
 * Map menu plugin contract exposing only the section number its menu item belongs to.
 */
namespace DalleVik.Portable
{
    public interface IMapMenuItemPlugin
    {
        int GroupSection { get; }
    }
}
