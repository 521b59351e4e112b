using DalleVik.Portable.Models;

namespace DalleVik.Portable.PageModels
{
    /// <summary>
    /// What the activity feed does when navigated back to: how to reload, and the result that came back with it.
    /// </summary>
    public class ActivityFeedLoadManager
    {
        public ActivityFeedLoadManager(ActivityFeedReloadType reloadType, object param = null)
        {
            ReloadType = reloadType;
            Param = param;
        }

        public ActivityFeedReloadType ReloadType { get; }

        public object Param { get; }
    }
}
