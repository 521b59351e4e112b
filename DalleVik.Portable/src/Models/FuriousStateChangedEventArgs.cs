/*
 * Carries one state change of the Furious link as event data: the kind of change, plus, for data
 * events, the received FuriousData and its message type. The one-argument constructor leaves the
 * data null and the message type NoMessage.
 */
using System;
using DalleVik.Portable.Ivi.Dortabex.V2016;

namespace DalleVik.Portable.Models
{
    public class FuriousStateChangedEventArgs : EventArgs
    {
        public FuriousStateChangedEventArgs(FuriousEventType eventType) : this(eventType, null, MessageTypes.NoMessage)
        {
        }

        public FuriousStateChangedEventArgs(FuriousEventType eventType, FuriousData furiousData, MessageTypes messageType)
        {
            EventType = eventType;
            FuriousData = furiousData;
            MessageType = messageType;
        }

        public FuriousEventType EventType { get; }

        public FuriousData FuriousData { get; }

        public MessageTypes MessageType { get; }
    }
}
