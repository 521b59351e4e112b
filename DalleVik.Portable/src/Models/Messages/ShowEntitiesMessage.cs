/*
 * Message carrying a sequence of shareable models, set once at construction and read-only to other
 * code.
 */
using System.Collections.Generic;

namespace DalleVik.Portable.Models.Messages
{
    public class ShowEntitiesMessage
    {
        public IEnumerable<IShareableModel> Entities { get; private set; }

        public ShowEntitiesMessage(IEnumerable<IShareableModel> entities)
        {
            Entities = entities;
        }
    }
}
