namespace DalleVik.Portable.Models.Messages
{
    /// <summary>
    /// Text protocol message.
    /// </summary>
    public class TextProtocolMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TextProtocolMessage"/> class from the parent class.
        /// </summary>
        public TextProtocolMessage()
        {
            
        }
        /// <summary>
        /// Gets or sets a value indicating whether this instance is winch installed.
        /// </summary>
        /// <value><c>true</c> if this instance is winch installed; otherwise, <c>false</c>.</value>
        public bool IsWinchInstalled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is in plow mode.
        /// </summary>
        /// <value><c>true</c> if this instance is in plow mode; otherwise, <c>false</c>.</value>
        public bool IsInPlowMode { get; set; }

        /// <summary>
        /// Gets or sets the response.
        /// </summary>
        /// <value>The response.</value>
        public string Response { get; set; }

        /// <summary>
        /// Gets or sets the type of the message.
        /// </summary>
        /// <value>The type of the message.</value>
        public MessageType MsgType { get; set; }
    }
}
