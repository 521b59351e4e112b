/*
 * Declares map selection: it accepts the map plugins, selects an event with its content, a single
 * model, or a drawer given by type, arguments, entity guid and overlay name, and shows activity
 * feed items with optional related models.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;

namespace DalleVik.Portable.Controllers
{
    public interface IMapController
    {
        IEnumerable<MapPlugin> MapPlugins { set; }

        Task SelectOnMap(Event @event, IEnumerable<ModelBase> eventContent);
        Task SelectOnMap(ModelBase model, bool addDrawerAsChild = false);
        Task SelectOnMap(System.Type drawerType, object drawerArgs, string entityGuid, string overlayName, bool locateEntityOnMap = false, bool addDrawerAsChild = false);
        Task ShowActivityFeedItemOnMap(ActivityFeedItem feedItem, IEnumerable<ModelBase> models = null);
        Task ShowActivityFeedItemOnMap(ActivityItemDrawerViewModelArguments drawerArgs, bool addAsChild, ActivityFeedItem feedItem, IEnumerable<ModelBase> models = null);
    }
}
