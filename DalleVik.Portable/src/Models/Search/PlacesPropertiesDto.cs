using DalleVik.Portable.Models.V2.DTOs;

namespace DalleVik.Portable.Models.Search
{
    /// <summary>The properties of a place found by search; read as a server place record.</summary>
    public class PlacesPropertiesDto : PlacesBaseDto
    {
    }
}
