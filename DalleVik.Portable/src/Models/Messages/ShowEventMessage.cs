/*
 * Message pairing an event model with its related content models; both are set only by the
 * constructor, which checks neither argument for null.
 */
using System.Collections.Generic;

namespace DalleVik.Portable.Models.Messages
{
    /// <summary>
    /// Represents an event being tapped
    /// </summary>
    public class ShowEventMessage
    {
        public ShowEventMessage(Event eventModel, IEnumerable<ModelBase> eventContent)
        {
            EventModel = eventModel;
            EventContent = eventContent;
        }

        public Event EventModel { get; private set; }
        public IEnumerable<ModelBase> EventContent { get; private set; }
    }
}
