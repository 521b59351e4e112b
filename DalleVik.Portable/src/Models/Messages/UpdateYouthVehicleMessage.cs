namespace DalleVik.Portable.Models.Messages
{
    /// <summary>
    /// Update youth vehicle message.
    /// </summary>
    public class UpdateYouthVehicleMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateYouthVehicleMessage"/> class from the parent class.
        /// </summary>
        public UpdateYouthVehicleMessage()
        {

        }
    }
}
