namespace DalleVik.Portable.Models.Messages
{
    /// <summary>
    /// Tells if map Get available Gas stations toggled open or close
    /// </summary>
    public class MapGasToggledMessage
    {
        /// <summary>
        /// toggled carries the resulting state, not a request to flip the current one.
        /// </summary>
        public MapGasToggledMessage(bool toggled)
        {
            Toggled = toggled;
        }
        /// <summary>
        /// Open if true close gas if false
        /// </summary>
        public bool Toggled { get; set; }
    }
}
