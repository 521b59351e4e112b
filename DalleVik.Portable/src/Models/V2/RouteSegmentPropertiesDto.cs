namespace DalleVik.Portable.Models.V2
{
    /// <summary>The properties of a route segment feature.</summary>
    public class RouteSegmentPropertiesDto : FeaturePropertiesDto
    {
    }
}
