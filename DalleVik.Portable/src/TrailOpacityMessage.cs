namespace DalleVik.Portable
{
    /// <summary>
    /// Handles messages that request the trails layer be hidden or shown
    /// </summary>
    public class TrailOpacityMessage
    {
        /// <summary>
        /// Both members can be left unset, in which case IsOpaque is false and VehicleClassCode is
        /// null.
        /// </summary>
        public string VehicleClassCode { get; set; }
        public bool IsOpaque { get; set; }
    }
}
