/*
 * Map plugin that previews an entity color for the item identified by a guid string.
 */
using DalleVik.Portable.Models;

namespace DalleVik.Portable.PageModels
{
    public interface IMapPluginWithColorPreview
    {
        void PreviewColorChange(string guid, EntityColor color);
    }
}
