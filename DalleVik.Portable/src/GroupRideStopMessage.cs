/*
 * Empty message class; receivers act on its arrival, not on its contents.
 */
namespace DalleVik.Portable
{
    public class GroupRideStopMessage
    {
        public GroupRideStopMessage()
        {
        }
    }
}
