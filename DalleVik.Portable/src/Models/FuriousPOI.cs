namespace DalleVik.Portable.Models
{
    /// <summary>A point on the Furious display's buddy or waypoint list.</summary>
    public class FuriousPOI
    {
        public float? Latitude { get; set; }

        public float? Longitude { get; set; }

        public string Description { get; set; }

        public int IconIndex { get; set; }
    }
}
