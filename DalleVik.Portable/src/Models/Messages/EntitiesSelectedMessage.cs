/*
 * Groups several single-entity selection messages into one; the sequence reference is kept as
 * passed, so a lazy query runs only when read.
 */
using System.Collections.Generic;

namespace DalleVik.Portable.Models.Messages
{
    public class EntitiesSelectedMessage
    {
        public EntitiesSelectedMessage(IEnumerable<EntitySelectedMessage> messages)
        {
            Messages = messages;
        }
        
        public IEnumerable<EntitySelectedMessage> Messages { get; private set; }
    }
}
