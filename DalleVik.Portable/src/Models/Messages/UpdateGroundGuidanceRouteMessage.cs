/*
 * Message carrying one latitude-longitude position, set only at construction, for a ground
 * guidance route update.
 */
namespace DalleVik.Portable.Models.Messages
{
    public class UpdateGroundGuidanceRouteMessage
    {
        public UpdateGroundGuidanceRouteMessage(ILatLon position)
        {
            Position = position;
        }

        public ILatLon Position { get; private set; }
    }
}
