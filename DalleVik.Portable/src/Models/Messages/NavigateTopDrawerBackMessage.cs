namespace DalleVik.Portable.Models.Messages
{
    /// <summary>
    /// Message requesting a navigation off of a child page that just updated the map or Top Drawer Page
    /// </summary>
    public class NavigateTopDrawerBackMessage
    {
        /// <summary>
        /// Carries no data. Sending the message is itself the request.
        /// </summary>
        public NavigateTopDrawerBackMessage()
        {
        }
    }
}
