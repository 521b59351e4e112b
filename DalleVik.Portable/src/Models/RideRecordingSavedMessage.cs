/*
 * Carries a single Guid, set through its public property with no constructor.
 */
using System;

namespace DalleVik.Portable.Models
{
    public class RideRecordingSavedMessage
    {
        public Guid Guid { get; set; }
    }
}
