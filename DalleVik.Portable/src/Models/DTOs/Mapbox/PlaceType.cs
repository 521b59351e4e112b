/*
 * Place categories for the Mapbox DTOs. Member order gives implicit values 0 to 19, so inserting a
 * member shifts every later number.
 */
namespace DalleVik.Portable.Models.DTOs.Mapbox
{
    public enum PlaceType
    {
        Country,
        Region,
        Postcode,
        District,
        Place,
        Locality,
        Block,
        Neighborhood,
        Address,
        Poi,
        Street,
        City,
        State,
        PostalCode,
        CHome,
        Oaza,
        RegionCode,
        Prefecture,
        County,
        CountryCode
    }
}
