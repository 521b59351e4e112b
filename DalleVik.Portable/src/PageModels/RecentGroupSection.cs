/*
 * Section for recent groups that adds only its localized heading to GroupSection.
 */
namespace DalleVik.Portable.PageModels
{
    public class RecentGroupSection : GroupSection
    {
        public RecentGroupSection()
            : base()
        {
        }

        public override string Name { get { return StringResources.GroupRidePageModelRecentGroups; } }
    }
}
