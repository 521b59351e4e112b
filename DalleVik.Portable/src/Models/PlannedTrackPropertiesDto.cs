namespace DalleVik.Portable.Models
{
    /// <summary>The properties of a planned track feature.</summary>
    public class PlannedTrackPropertiesDto : FeaturePropertiesDto
    {
    }
}
