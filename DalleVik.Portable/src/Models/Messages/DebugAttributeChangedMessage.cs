/*
 * Mutable name and value pair, both settable after construction.
 */
namespace DalleVik.Portable.Models.Messages
{
    public class DebugAttributeChangedMessage
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
