namespace DalleVik.Portable
{
    /// <summary>
    /// Handles messages that request the trails layer be hidden or shown
    /// </summary>
    public class TrailsVisibilityMessage
    {
        /// <summary>
        /// When this is not set it is false, so the message asks for the trails to be hidden.
        /// </summary>
        public bool TrailsAreVisible { get; set; }
    }
}
