namespace DalleVik.Portable.Models
{
    /// <summary>Asks the map to draw the line of a ride being recovered.</summary>
    public class RenderRideRecoveryLineMessage
    {
        public PolyLine PolyLine { get; set; }
    }
}
