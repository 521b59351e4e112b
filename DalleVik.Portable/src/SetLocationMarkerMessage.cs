/*
 * Carries the marker details for a map request about the user's location. Four constructors set
 * different subsets of the data. The first three set the marker type and message type, optionally
 * adding a vertical offset, a sender and text. The fourth sets only the message type and color,
 * which leaves MarkerType at its enum default and OffsetY at zero. MarkerType, MessageType and
 * OffsetY have private setters, so they are fixed after construction. Color, Sender and Text
 * remain writable.
 */
using DalleVik.Portable.Models;

namespace DalleVik.Portable
{
    /// <summary>
    /// Handles messages that request the map shows a waypoint marker on the current user location
    /// </summary>
    public class SetLocationMarkerMessage
    {
        public SetLocationMarkerMessage(SetLocationMarkerType markerType, SetLocationMarkerMessageType messageType)
        {
            MarkerType = markerType;
            MessageType = messageType;
        }

        public SetLocationMarkerMessage(SetLocationMarkerType markerType, SetLocationMarkerMessageType messageType, int offsetY)
        {
            MarkerType = markerType;
            MessageType = messageType;
            OffsetY = offsetY;
        }

        public SetLocationMarkerMessage(SetLocationMarkerType markerType, SetLocationMarkerMessageType messageType, int offsetY, string sender, string text = null)
        {
            MarkerType = markerType;
            MessageType = messageType;
            OffsetY = offsetY;
            Sender = sender;
            Text = text;
        }

        public SetLocationMarkerMessage(SetLocationMarkerMessageType messageType, EntityColor color)
        {
            MessageType = messageType;
            Color = color;
        }

        public SetLocationMarkerType MarkerType { get; private set; }

        public SetLocationMarkerMessageType MessageType { get; private set; }

        public EntityColor Color { get; set; }

        public int OffsetY { get; private set; }

        public string Sender { get; set; }

        public string Text { get; set; }
    }
}
