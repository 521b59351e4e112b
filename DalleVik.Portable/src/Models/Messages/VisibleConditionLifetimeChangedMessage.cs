namespace DalleVik.Portable.Models.Messages
{
    /// <summary>
    /// Visible condition lifetime changed message.
    /// </summary>
    public class VisibleConditionLifetimeChangedMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VisibleConditionLifetimeChangedMessage"/> class from the parent class.
        /// </summary>
        public VisibleConditionLifetimeChangedMessage()
        {
            
        }
    }
}
