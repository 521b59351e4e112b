/*
 * Carries a TabBarMessageType that is fixed after construction.
 */
namespace DalleVik.Portable.Models
{
    public class TabBarMessage
    {
        public TabBarMessage(TabBarMessageType type)
        {
            Type = type;
        }

        public TabBarMessageType Type { get; private set; }

    }
}
