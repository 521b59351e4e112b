/*
 * Parameterless message with an optional ExcludedPluginType, which stays null unless a sender
 * assigns it.
 */
using System;

namespace DalleVik.Portable
{
    public class DoneWithDrawerMessage
    {
        public DoneWithDrawerMessage()
        {
        }

        public Type ExcludedPluginType { get; set; }
    }
}
