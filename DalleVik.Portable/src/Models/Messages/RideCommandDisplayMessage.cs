namespace DalleVik.Portable.Models.Messages
{
    /// <summary>
    /// Ride command display message.
    /// </summary>
    public class RideCommandDisplayMessage 
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RideCommandDisplayMessage"/> class from the parent class.
        /// </summary>
        public RideCommandDisplayMessage()
        {
        }
        /// <summary>
        /// Gets or sets a value indicating whether this instance is adapter on.
        /// </summary>
        /// <value><c>true</c> if this instance is adapter on; otherwise, <c>false</c>.</value>
        public bool IsAdapterOn { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is connected.
        /// </summary>
        /// <value><c>true</c> if this instance is connected; otherwise, <c>false</c>.</value>
        public bool IsConnected { get; set; }
        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        /// <value>The text.</value>
        public string Text { get; set; }


    }
}
