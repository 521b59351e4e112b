/*
 * Two extension overloads, one on page models and one on view models, open a map drawer. Each
 * resolves a view model of type T from the parameter. It then publishes an analytics message and a
 * navigation message that carries the drawer and the changeTabs flag.
 */
using Newtonsoft.Json;
using Splat;
using XLabs;


namespace DalleVik.Portable.PageModels
{
	public static class PageModelBaseExtension
	{
		public static void NavigateToMapDrawer<T>(this PageModelBase pageModel, object parameter = null, bool changeTabs = true) where T : ViewModelBase
		{
			// The as-cast yields null when T is not a DrawerViewModel.
			var vm = ViewModelBase.ResolveViewModel<T>(parameter) as DrawerViewModel;
			pageModel.Publish(new AnalyticsTrackedMessage(vm, null));
			pageModel.Publish(new NavigateToMapItemDetailMessage(vm, changeTabs));
		}

		public static void NavigateToMapDrawer<T>(this ViewModelBase viewModelBase, object parameter = null, bool changeTabs = true) where T : ViewModelBase
		{
			var vm = ViewModelBase.ResolveViewModel<T>(parameter) as DrawerViewModel;
			// Here the analytics message goes out through the resolved drawer rather than through
			// the caller.
			vm.Publish(new AnalyticsTrackedMessage(vm, null));
			viewModelBase.Publish(new NavigateToMapItemDetailMessage(vm, changeTabs));
		}
	}
}
