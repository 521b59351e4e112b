/*
 * Static helpers that navigate the map drawers and tabs by publishing messages on the given event
 * hub, leaving the actual view changes to whoever subscribes; the two drawer helpers also record a
 * usage-log entry naming the drawer view model types.
 */
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.PageModels
{
    public static class PageNavigationHelper
    {
        /// <summary>
        /// Hides the top drawer.
        /// </summary>
        /// <param name="eventHub">The event hub.</param>
        public static void HideTopMapDrawer(IEventHub eventHub, bool changeTabs = true)
        {
            // Hiding is expressed as navigating to an empty NoTopDrawerViewModel, with changeTabs
            // passed through on the message.
            var topDrawer = new NoTopDrawerViewModel();
            UsageLoggerService.Log("NavigateToTopMapDrawer " + topDrawer.GetType().Name);
            eventHub.Publish(new NavigateToMapItemDetailMessage(topDrawer, changeTabs));
        }

        /// <summary>
        /// Navigates to an Top/Bottom map drawer.
        /// </summary>
        public static void NavigateToTopBottomMapDrawer<TTop, TBottom>(IEventHub eventHub, object parameterTop = null, object parameterBottom = null)
            where TTop : ViewModelBase
            where TBottom : ViewModelBase
        {
            // Each drawer is resolved with its own optional parameter and cast to the top or
            // bottom drawer type that the message carries.
            var topDrawer = ViewModelBase.ResolveViewModel<TTop>(parameterTop) as TopDrawerViewModel;         
            var bottomDrawer = ViewModelBase.ResolveViewModel<TBottom>(parameterBottom) as BottomDrawerViewModel;
            UsageLoggerService.Log("NavigateToTopBottomMapDrawer " + topDrawer.GetType().Name + ", " + bottomDrawer.GetType().Name);
            eventHub.Publish(new DisplayBothTopAndBottomDrawersMessage(topDrawer, bottomDrawer));
 
        }

        public static void NavigateToMap(IEventHub eventHub)
        {
            eventHub.Publish(new NavigateToTabMessage(TabType.Map));
        }


        public static void NavigateToRidesTab(IEventHub eventHub, RidesTabs type) {
            // The Rides tab is selected first, then the sub-tab message names which rides view to
            // show.
            eventHub.Publish(new NavigateToTabMessage(TabType.Rides));
            eventHub.Publish(new NavigateToRidesTabMessage(type));
        }          
    }
}
