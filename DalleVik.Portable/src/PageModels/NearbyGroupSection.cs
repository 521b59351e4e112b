/*
 * Section for nearby groups that adds only its localized heading to GroupSection.
 */
namespace DalleVik.Portable.PageModels
{
    public class NearbyGroupSection : GroupSection
    {
        public NearbyGroupSection()
            : base()
        {
        }

        public override string Name { get { return StringResources.GroupRidePageModelNearbyGroups; } }
    }
}
