/*
 * Selects a content filter: default, events or images.
 */
namespace DalleVik.Portable.Models
{
    public enum ContentFilterType
    {
        Default, 
        Events,
        Images
    }
}
