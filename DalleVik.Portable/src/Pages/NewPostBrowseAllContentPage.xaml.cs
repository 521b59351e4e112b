/*
 * Builds a tabbed picker of content lists: routes, tracked rides, places or waypoints, areas and
 * collections. Each tab is a CustomListView whose items, item-click command and refreshing flag
 * are bound by property name to NewPostBrowseAllContentPageModel members, and every list sends a
 * clicked item to the same ShareCommand. Which tabs exist, and in what order, depends on feature
 * flags and the app SKU and is fixed in the constructor. Data loads per tab: on appearing and on
 * every tab change, LoadContent matches the selected tab's title and asks the page model to load
 * only that tab.
 */
using DalleVik.Portable.Controls;
using DalleVik.Portable.PageModels;
using System;
using Xamarin.CommunityToolkit.Markup;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewPostBrowseAllContentPage : TabPageExtended
    {
        /// <summary>
        /// Used here only to start loads; the lists reach its data through name-based bindings.
        /// </summary>
        private readonly NewPostBrowseAllContentPageModel pageModel;
        /// <summary>
        /// Runs the non-ride loads off the thread that calls LoadContent.
        /// </summary>
        private readonly Extensions.IThreadInvocationHelper threadHelper;

        public NewPostBrowseAllContentPage(NewPostBrowseAllContentPageModel pageModel, 
                                            IFeatureService featureService,
                                            Extensions.IThreadInvocationHelper threadHelper)
        {
            InitializeComponent();
            this.pageModel = pageModel;
            this.threadHelper = threadHelper;
            // One selector instance serves every tab's list, so all tabs choose item templates by
            // the same rules.
            var templateSelector = new NewPostDataTemplateSelector();

            // With the motorcycle feature on, Routes becomes the first tab, ahead of Tracked
            // Rides.
            if (featureService.IsMotorcycleEnabled())
            {
                Children.Add(CreatedPlannedRoutesPage(templateSelector));
            }
            Children.Add(new TopTabContentPage2
            {
                Title = StringResources.TrackedRidesText,
                IconImageSource = ImageSource.FromFile("IconTabsRides.png"),
                Content = new CustomListView
                {
                    BackgroundColor = ColorPalette.LightGray,
                    HasUnevenRows = true,
                    IsPullToRefreshEnabled = false,
                    SeparatorVisibility = SeparatorVisibility.None,
                    ItemTemplate = templateSelector,
                }.Bind(CustomListView.ItemsSourceProperty, nameof(NewPostBrowseAllContentPageModel.Rides))
                 .Bind(CustomListView.ItemClickCommandProperty, nameof(NewPostBrowseAllContentPageModel.ShareCommand))
                 .Bind(CustomListView.IsRefreshingProperty, nameof(NewPostBrowseAllContentPageModel.IsRidesRefreshing))
            });

            // LoadContent recognizes this tab by its title, so both possible titles must stay in
            // its waypoint check.
            Children.Add(new TopTabContentPage2
            {
                Title = featureService.IsMotorcycleEnabled() ? StringResources.SavedPlacesText : StringResources.WaypointsText,
                IconImageSource = ImageSource.FromFile("IconTabsPlaces.png"),
                Content = new CustomListView
                {
                    BackgroundColor = ColorPalette.LightGray,
                    HasUnevenRows = true,
                    IsPullToRefreshEnabled = false,
                    SeparatorVisibility = SeparatorVisibility.None,
                    ItemTemplate = templateSelector,
                }.Bind(CustomListView.ItemsSourceProperty, nameof(NewPostBrowseAllContentPageModel.Waypoints))
                 .Bind(CustomListView.ItemClickCommandProperty, nameof(NewPostBrowseAllContentPageModel.ShareCommand))
                 .Bind(CustomListView.IsRefreshingProperty, nameof(NewPostBrowseAllContentPageModel.IsWaypointsRefreshing))
            });

            // For the ORV SKU, Routes follows the places tab instead. Example: motorcycle off, ORV
            // SKU and areas on gives Rides, Waypoints, Routes, Areas, Collections.
            if (AppConfig.AppSku == AppSku.ORV)
            {
                Children.Add(CreatedPlannedRoutesPage(templateSelector));
            }

            // Without this feature there is no Areas tab, so LoadContent never reaches LoadAreas.
            if (featureService.IsAreaFeatureEnabled())
            {
                Children.Add(new TopTabContentPage2
                {
                    Title = StringResources.AreasTabTitle,
                    IconImageSource = ImageSource.FromFile("IconTabsAreas.png"),
                    Content = new CustomListView
                    {
                        BackgroundColor = ColorPalette.LightGray,
                        HasUnevenRows = true,
                        IsPullToRefreshEnabled = false,
                        SeparatorVisibility = SeparatorVisibility.None,
                        ItemTemplate = templateSelector,
                    }.Bind(CustomListView.ItemsSourceProperty, nameof(NewPostBrowseAllContentPageModel.Areas))
                     .Bind(CustomListView.ItemClickCommandProperty, nameof(NewPostBrowseAllContentPageModel.ShareCommand))
                     .Bind(CustomListView.IsRefreshingProperty, nameof(NewPostBrowseAllContentPageModel.IsAreasRefreshing))
                });
            }

            // Added last, so Collections is always the final tab.
            Children.Add(new TopTabContentPage2
            {
                Title = StringResources.CollectionsText,
                IconImageSource = ImageSource.FromFile("IconTabsCollections.png"),
                Content = new CustomListView
                {
                    BackgroundColor = ColorPalette.LightGray,
                    HasUnevenRows = true,
                    IsPullToRefreshEnabled = false,
                    SeparatorVisibility = SeparatorVisibility.None,
                    ItemTemplate = templateSelector,
                }.Bind(CustomListView.ItemsSourceProperty, nameof(NewPostBrowseAllContentPageModel.Collections))
                 .Bind(CustomListView.ItemClickCommandProperty, nameof(NewPostBrowseAllContentPageModel.ShareCommand))
                 .Bind(CustomListView.IsRefreshingProperty, nameof(NewPostBrowseAllContentPageModel.IsCollectionsRefreshing))
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The tab-change handler is not attached yet, so this call loads whichever tab is
            // selected when the page shows.
            LoadContent();

            // Attached here and detached in OnDisappearing so each appearance holds one handler;
            // without the detach, every return to the page would add another and repeat each load
            // per tab switch.
            CurrentPageChanged += NewPostBrowseAllContentPage_CurrentPageChanged;
        }


        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Keeps tab changes from starting loads while the page is not shown.
            CurrentPageChanged -= NewPostBrowseAllContentPage_CurrentPageChanged;
        }

        /// <summary>
        /// Every switch reloads the newly selected tab, including tabs visited before.
        /// </summary>
        private void NewPostBrowseAllContentPage_CurrentPageChanged(object sender, EventArgs e) => LoadContent();

        /// <summary>
        /// Chooses the load by comparing the selected tab's title with the same strings used to
        /// build the tabs, so tab titles must stay distinct and unchanged; a title matching no
        /// branch loads nothing.
        /// </summary>
        private void LoadContent()
        {
            if (CurrentPage.Title == StringResources.TrackedRidesText)
            {
                // Rides load directly on the calling thread, unlike every other branch.
                pageModel.LoadRides();
            }
            else if (CurrentPage.Title == StringResources.SavedPlacesText || CurrentPage.Title == StringResources.WaypointsText)
            {
                // The returned task goes to Forget rather than being awaited, so LoadContent
                // returns before the load finishes.
                threadHelper.InvokeOnBackgroundThread(async () => await pageModel.LoadWaypoints()).Forget();
            }
            else if (CurrentPage.Title == StringResources.AreasTabTitle)
            {
                threadHelper.InvokeOnBackgroundThread(async () => await pageModel.LoadAreas()).Forget();
            }
            else if (CurrentPage.Title == StringResources.CollectionsText)
            {
                threadHelper.InvokeOnBackgroundThread(async () => await pageModel.LoadCollections()).Forget();
            }
            else if (CurrentPage.Title == StringResources.RoutesText)
            {
                threadHelper.InvokeOnBackgroundThread(async () => await pageModel.LoadRoutes()).Forget();
            }
        }

        /// <summary>
        /// Builds the Routes tab, bound to Routes and IsRoutesRefreshing; the constructor calls it
        /// in the first position for motorcycle builds and after the places tab for ORV.
        /// </summary>
        private Page CreatedPlannedRoutesPage(DataTemplateSelector dataTemplate) =>
            new TopTabContentPage2
            {
                Title = StringResources.RoutesText,
                IconImageSource = ImageSource.FromFile("IconTabsRoutes.png"),
                Content = new CustomListView
                {
                    BackgroundColor = ColorPalette.LightGray,
                    HasUnevenRows = true,
                    IsPullToRefreshEnabled = false,
                    SeparatorVisibility = SeparatorVisibility.None,
                    ItemTemplate = dataTemplate,
                }.Bind(CustomListView.ItemsSourceProperty, nameof(NewPostBrowseAllContentPageModel.Routes))
                    .Bind(CustomListView.ItemClickCommandProperty, nameof(NewPostBrowseAllContentPageModel.ShareCommand))
                    .Bind(CustomListView.IsRefreshingProperty, nameof(NewPostBrowseAllContentPageModel.IsRoutesRefreshing))
            };
    }
}
