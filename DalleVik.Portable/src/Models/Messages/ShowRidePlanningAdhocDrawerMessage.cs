/*
 * Message carrying a latitude-longitude position and an optional location model, which defaults to
 * null; both are set only at construction.
 */
namespace DalleVik.Portable.Models.Messages
{
    public class ShowRidePlanningAdhocDrawerMessage
    {
        public ShowRidePlanningAdhocDrawerMessage(ILatLon position, ModelWithLocation location = null)
        {
            Position = position;
            Location = location;
        }

        public ILatLon Position { get; private set; }
        public ModelWithLocation Location { get; private set; }
    }
}
