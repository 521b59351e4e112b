/*
 * Reports a sync status for one model type, given as a System.Type. IsCompleted is true only for
 * Failed or Succeeded, so every other SyncStatusMessageType counts as not completed.
 */
using System;

namespace DalleVik.Portable.Models
{
    public class IndividualSyncStatusMessage
    {
        public IndividualSyncStatusMessage(SyncStatusMessageType messageType, Type model)
        {
            MessageType = messageType;
            Model = model;

        }

        public bool IsCompleted => MessageType == SyncStatusMessageType.Failed || MessageType == SyncStatusMessageType.Succeeded;
        public SyncStatusMessageType MessageType { get; private set; }

        /// <summary>
        /// Unlike MessageType, Model keeps a public setter and can change after construction.
        /// </summary>
        public Type Model { get; set; }

    }
}
