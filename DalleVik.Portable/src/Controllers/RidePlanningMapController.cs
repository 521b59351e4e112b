/*
 * Map controller for ride planning that adds only a teardown on top of BaseMapController, cleaning
 * up each map plugin before the base cleanup runs.
 */
using System.Reactive.Linq;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Exceptions;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Pages;
using DalleVik.Portable.Pages.MapTab;

namespace DalleVik.Portable.Controllers
{
    public class RidePlanningMapController : BaseMapController, IRidePlanningMapController
    {
        public RidePlanningMapController(
            IEntityTypeProcessorService entityTypeProcessorService,
            IEventHub eventHub)
            : base(entityTypeProcessorService, eventHub)
        {
        }

        /// <summary>
        /// MapPlugins is moved to a local and nulled before the plugins are cleaned up, so a
        /// repeated call returns at once without cleaning them twice.
        /// </summary>
        public override void CleanUp()
        {
            if (MapPlugins == null)
                return;

            var plugins = MapPlugins;
            MapPlugins = null;
            foreach (var plugin in plugins)
                plugin.CleanUp();

            // Order is important!
            base.CleanUp();
        }
    }
}
