namespace DalleVik.Portable.Models.Messages
{
    /// <summary>
    /// Snow condition changed message.
    /// </summary>
    public class SnowConditionChangedMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SnowConditionChangedMessage"/> class from the parent class.
        /// </summary>
        public SnowConditionChangedMessage()
        {
            
        }
    }
}
