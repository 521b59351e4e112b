/*
 * Builds the tabbed list screen by resolving one page per list page model and adding it as a tab
 * with a title and icon, in an order set by feature checks and the app SKU. After the tabs exist,
 * it selects the one whose binding context type equals the page model's ShownList. The back button
 * is consumed here and only used to leave multi-select mode.
 */
using System.Linq;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.PageModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
	public partial class ItemListTabbedPage : TabPageExtended
    {
		/// <summary>
		/// Kept after construction so the back button handler can read the multi-select state.
		/// </summary>
		ItemListTabbedPageModel pageModel;


        public ItemListTabbedPage(ItemListTabbedPageModel pageModel)
        {
        	InitializeComponent();
			BindingContext = this.pageModel = pageModel;

		    // With the motorcycle feature on, the routes tab comes before Rides and becomes the
		    // first tab.
		    if (this.pageModel.FeatureService.IsMotorcycleEnabled())
		    {
			    Children.Add(CreatedPlannedRoutesPage());
		    }
			
			// Setup the 'Rides' tab.
		    var ridesListPage = PageModelBase.ResolveToPage(typeof(RidesListPageModel), null);
		    ridesListPage.Title = StringResources.TrackedRidesText;
		    ridesListPage.IconImageSource = "IconTabsRides.png";
		    Children.Add(ridesListPage);

            var waypointsListPage = PageModelBase.ResolveToPage(typeof(WaypointsListPageModel), null);
            // The same page is titled Saved Places or Waypoints depending on the motorcycle
            // feature.
            waypointsListPage.Title = pageModel.FeatureService.IsMotorcycleEnabled() ? StringResources.SavedPlacesText : StringResources.WaypointsText;
            waypointsListPage.IconImageSource = "IconTabsPlaces.png";
            Children.Add(waypointsListPage);

            // For the ORV build the routes tab sits after Waypoints instead of first.
            if (AppConfig.AppSku == AppSku.ORV)
			{
				Children.Add(CreatedPlannedRoutesPage());
			}

			if (this.pageModel.FeatureService.IsAreaFeatureEnabled())
			{
				var geofenceListPage = PageModelBase.ResolveToPage(typeof(GeofenceListPageModel), null);
				geofenceListPage.Title = StringResources.AreasTabTitle;
				geofenceListPage.IconImageSource = "IconTabsAreas.png";
				Children.Add(geofenceListPage);
			}

            var collectionListPage = PageModelBase.ResolveToPage(typeof(CollectionsListPageModel), null);
            collectionListPage.Title = StringResources.CollectionsText;
            collectionListPage.IconImageSource = "IconTabsCollections.png";
            Children.Add(collectionListPage);

            // For example, if ShownList is typeof(CollectionsListPageModel), the Collections tab
            // is selected; if no tab's binding context matches (or any is null), the current tab
            // is left as it was.
            CurrentPage = Children.FirstOrDefault(c => c.BindingContext?.GetType() == pageModel.ShownList) ?? CurrentPage;
        }

        /// <summary>
        /// Always returns true, so the platform never navigates back from this page; the press only
        /// publishes a message to turn off multi-select when its cancel icon is showing.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
			if (pageModel.IsMultiSelectCancelIconVisible)
			{
				AppIoC.Resolve<IEventHub>().Publish(new DisableMultiSelectMessage());
			}
			return true;
        }
		
		/// <summary>
		/// Shared by both places that may add the routes tab, so title and icon stay the same
		/// either way.
		/// </summary>
		Page CreatedPlannedRoutesPage()
		{
			// Create the Plan routes page
		    var plannedRoutesListPage = PageModelBase.ResolveToPage(typeof(RoutesListPageModel), null);
		    plannedRoutesListPage.Title = StringResources.RoutesText;
		    plannedRoutesListPage.IconImageSource = "IconTabsRoutes.png";
			return plannedRoutesListPage;
		}
	}
}
