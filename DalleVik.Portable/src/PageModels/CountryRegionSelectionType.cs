/*
 * Selection level: a country or a region.
 */
namespace DalleVik.Portable.PageModels
{
    public enum CountryRegionSelectionType
    {
        Country,
        Region
    }
}
