/*
 * Carries a link event type and, optionally, the link data that came with it, both fixed at
 * construction.
 */
using System;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.BluetoothLink
{
    public class LinkStateChangedEventArgs : EventArgs
    {
        /// <summary>
        /// With this constructor LinkData stays null.
        /// </summary>
        public LinkStateChangedEventArgs(LinkEventType linkEventType)
        {
            this.LinkEventType = linkEventType;
        }

        public LinkStateChangedEventArgs(LinkEventType linkEventType, LinkData linkData)
        {
            this.LinkEventType = linkEventType;
			this.LinkData = linkData;
        }

		public LinkEventType LinkEventType { get; private set; }

		public LinkData LinkData { get; private set; }
    }
}
