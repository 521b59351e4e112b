namespace DalleVik.Portable.Models.Messages
{
    /// <summary>
    /// Update route details panel message.
    /// </summary>
    public class UpdateRouteDetailPanelMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateRouteDetailPanelMessage"/> class from the parent class.
        /// </summary>
        public UpdateRouteDetailPanelMessage()
        {
            
        }
    }
}
