/*
 * Builds a tabbed list page for one model type: a pull-to-refresh list bound to the page model's
 * ListItems, with a header, a footer, overlaid floating action buttons and a multi-select options
 * bar. The constructor assembles this whole tree once, and the private builder methods each return
 * one piece of it. Almost every visual state is driven by bindings to the page model, such as
 * refreshing, connectivity, empty list, selection mode and button text. Tapping and scrolling are
 * routed to the model's commands. Once lazy initialization runs or a template changes after
 * loading, the page content is replaced by a view created from LazyContentTemplate.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalleVik.Portable.Controls;
using DalleVik.Portable.Controls.Buttons;
using DalleVik.Portable.Controls.Notifications;
using DalleVik.Portable.Converters;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Pages.ItemsTab;
using DalleVik.Portable.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    public abstract class ItemListPageBase<T> : TopTabContentPage, ILazyInitializeAsync where T : ModelBase, Synchronizer2.ISynchronizable
    {
        /// <summary>
        /// Attached bindable property; its change callback swaps in new content from the template
        /// once the page has been loaded.
        /// </summary>
        public static readonly BindableProperty LazyContentTemplateProperty = BindableProperty.CreateAttached(
            nameof(LazyContentTemplate),
            typeof(DataTemplate),
            typeof(ItemListPageBase<T>),
            null,
            propertyChanged: (bindable, _, __) => ((ItemListPageBase<T>)bindable).OnLazyContentTemplateChanged());

        /// <summary>
        /// Mirrors the page model's selection mode (bound in the constructor), so each change hides
        /// or shows the parent navigation bar.
        /// </summary>
        public static readonly BindableProperty IsMultiSelectEnabledProperty = BindableProperty.Create(
            nameof(IsMultiSelectEnabled),
            typeof(bool),
            typeof(ItemListPageBase<T>),
            false,
            propertyChanged: (bindable, _, __) => ((ItemListPageBase<T>)bindable).OnIsMultiSelectEnabledChanged());

        /// <summary>
        /// Height of each floating action button; the two padding constants below are used as its
        /// right and bottom margin.
        /// </summary>
        protected static readonly double ButtonSize = 44;

        protected const int ButtonPaddingRight = 15;
        protected const int ButtonPaddingBottom = 25;

        /// <summary>
        /// The model passed to the constructor; commands and the infinite-scroll checks go through
        /// this field, not through BindingContext.
        /// </summary>
        protected PageModels.ItemListPageModelBase<T> pageModel;
        /// <summary>
        /// Re-entry guard for infinite scroll, so a load is not started again while LoadMoreItems
        /// is executing.
        /// </summary>
        bool isListLoading;

        /// <summary>
        /// Cached after the first successful walk up the parent chain in
        /// OnIsMultiSelectEnabledChanged.
        /// </summary>
        private NavigationPage parentNavigationPage;

        public ItemListPageBase(
            ItemListPageModelBase<T> pageModel,
            ILocationService locationService) : base(pageModel)
        {
            AutomationId = "tabRides";
            Title = StringResources.RidesTabTitle.SkuCasing();
            this.pageModel = pageModel;

            // When the model reports that all lists are in selection mode, this binding sets
            // IsMultiSelectEnabled, whose change handler then hides the navigation bar.
            this.SetBinding(IsMultiSelectEnabledProperty, new Binding(
                                 nameof(PageModels.ItemListPageModelBase<T>.AreAllListsInSelectionMode),
                                 source: pageModel));

            // List view
            var listView = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                // Templates & styling
                AutomationId = "lstRides",
                ItemTemplate = new RidesTabDataTemplateSelector<T>(pageModel, locationService),
                BackgroundColor = ColorPalette.LightGray,
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None,
                IsPullToRefreshEnabled = true,
                Header = ListHeader(),
                Footer = ListFooter(),
                SelectionMode = ListViewSelectionMode.None
            };

            // These bindings name properties only, so they resolve against the page's binding
            // context rather than the pageModel field.
            listView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, nameof(pageModel.ListItems));
            listView.SetBinding(ListView.IsRefreshingProperty, nameof(pageModel.IsRefreshing), BindingMode.OneWay);
            listView.SetBinding(ListView.RefreshCommandProperty, nameof(pageModel.RefreshCommand));
            // Replaces the true set in the initializer: pull-to-refresh is enabled only while the
            // user is authenticated.
            listView.SetBinding(ListView.IsPullToRefreshEnabledProperty, "AuthenticationService.IsUserAuthenticated");
            listView.SetValue(AutomationProperties.IsInAccessibleTreeProperty, false);

            // Prepare for SlideMenu selection
            listView.ItemTapped += (sender, e) =>
            {
                // Return if the device is android because it handles the tap in Custom Renderer
                if (Device.RuntimePlatform == Device.Android)
                {
                    return;
                }

                // In selection mode a tap toggles selection through ItemSelectedCommand; otherwise
                // it opens or acts on the item through ItemTappedCommand.
                if (pageModel.AreAllListsInSelectionMode)
                {
                    this.pageModel.ItemSelectedCommand.Execute(e.Item);
                }
                else
                {
                    this.pageModel.ItemTappedCommand.Execute(e.Item);
                }
            };

            // Infinite Scroll
            listView.ItemAppearing += (sender, e) =>
            {
                // An empty list has no last item to compare against, and indexing Count - 1 on it
                // would throw.
                if (isListLoading || this.pageModel.ListItems.Count == 0)
                {
                    return;
                }

                // Both sides are cast to object, so this is a reference check: only the exact last
                // item object in ListItems starts a load. With 20 items, the appearance of item 19
                // triggers LoadMoreItems.
                if ((object)e.Item == (object)this.pageModel.ListItems[this.pageModel.ListItems.Count - 1])
                {
                    isListLoading = true;
                    this.pageModel.LoadMoreItems.Execute(null);
                    isListLoading = false;
                }
            };

            // The options bar binds to the tabbed page model resolved here, not to this page's
            // model, so one bar state can cover every list tab.
            var multiSelectOptionsBar = new MultiSelectOptionsBar
            {
                BindingContext = PageModelBase.ResolvePageModel<ItemListTabbedPageModel>()
            };
            multiSelectOptionsBar.SetBinding(IsVisibleProperty, "ShowMultiSelectOptionsBar");

            var multiSelectOptionsBarLine = new BorderLine
            {
                VerticalOptions = LayoutOptions.Start,
            };
            multiSelectOptionsBarLine.SetBinding(IsVisibleProperty, "ShowMultiSelectOptionsBar");

            // Row 0 (star) holds the list with the floating buttons overlaid on it; row 1 (auto)
            // holds the options bar, which takes no height while hidden.
            var contentWrapper = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.Fill,
                BackgroundColor = ColorPalette.LightGray, //View's background in case animations needs to pass backgound
                ColumnSpacing = 0,
                RowSpacing = 0,
                Padding = new Thickness(0, 0, 0, 2),
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto },
                },
            };

            contentWrapper.Children.Add(listView, 0, 0);

            // Each button goes into column 1 of the same cell, so buttons returned by
            // GetFloatingActionButtons overlap; the star column pushes them to the right edge.
            var floatingActionButtonGrid = GetFloatingActionButtonGrid();
            foreach(var button in GetFloatingActionButtons())
            {
                floatingActionButtonGrid.Children.Add(button, 1, 0);
            }

            // Added after the list in the same cell, so the button grid is drawn on top of the
            // list.
            contentWrapper.Children.Add(floatingActionButtonGrid, 0, 0);

            contentWrapper.Children.Add(new StackLayout
            {
                Spacing = 0,
                Children = {
                    multiSelectOptionsBarLine,
                    multiSelectOptionsBar
                }
            }, 0, 1);

            // The alert banner sits above the list content and outside the grid, so it never
            // overlaps the list.
            var rootContentWrapper = new StackLayout
            {
                Spacing = 0,
                Children =
                {
                    AddDataSignalBar(),
                    contentWrapper
                }
            };

            Content = rootContentWrapper;
        }

        /// <summary>
        /// Lazy-initialization state is stored by the LazyInitializeAsync helper against this page
        /// rather than in a field.
        /// </summary>
        LazyInitializeState ILazyInitializeAsync.LazyInitializeState { get => LazyInitializeAsync.GetLazyInitializeState(this); set => LazyInitializeAsync.SetLazyInitializeState(this, value); }

        bool ILazyInitializeAsync.IsLoaded => LazyInitializeAsync.GetIsLoaded(this);

        public DataTemplate LazyContentTemplate
        {
            get => (DataTemplate)GetValue(LazyContentTemplateProperty);
            set
            {
                // Equal values return early, so setting the same template again does not rebuild
                // the content.
                if (object.Equals(LazyContentTemplate, value)) return;
                SetValue(LazyContentTemplateProperty, value);
                OnLazyContentTemplateChanged();
                OnPropertyChanged();
            }
        }

        public bool IsMultiSelectEnabled
        {
            get => (bool)GetValue(IsMultiSelectEnabledProperty);
            set
            {
                // Returns early when the value is unchanged, so the navigation bar is only updated
                // on a real change.
                if (IsMultiSelectEnabled == value) return;
                SetValue(IsMultiSelectEnabledProperty, value);
                OnIsMultiSelectEnabledChanged();
                OnPropertyChanged();
            }
        }

        int ILazyInitializeAsync.LoadPriority => 0;

        /// <summary>
        /// Replaces the list tree built in the constructor with the lazily created view and gives
        /// it the page's binding context; true reports success.
        /// </summary>
        async Task<bool> ILazyInitializeAsync.InitializeAsync()
        {
            var content = await CreateLazyContentAsync();
            content.BindingContext = BindingContext;
            Content = content;
            return true;
        }

        /// <summary>
        /// Subclasses can override this to build content asynchronously; by default it creates
        /// content from LazyContentTemplate synchronously.
        /// </summary>
        protected virtual Task<View> CreateLazyContentAsync() => Task.FromResult<View>((View)LazyContentTemplate.CreateContent());

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Each time the page appears, an analytics event records the model type's name as the
            // chosen category.
            App.Localytics.TagEvent(AnalyticsEventTags.RidesListPage.ChangeCategory,
                                    new Dictionary<string, string>
                                    {
                                        { "category chosen", typeof(T).Name },
                                    });
        }

        /// <summary>
        /// Hook for subclasses: a non-null view is placed in the list header between the top border
        /// line and the last-sync message.
        /// </summary>
        protected virtual View CreateFeatureHeader()
        {
            return null;
        }

        /// <summary>
        /// Each visible button property (visibility, text, icon, command) is bound by name to the
        /// page model, so the model controls the button fully.
        /// </summary>
        protected Button CreateFloatingActionButton()
        {
            var roundFloatingActionButton = new RoundButtonPrimary
            {
                HeightRequest = ButtonSize,
                Margin = new Thickness(0, 0, ButtonPaddingRight, ButtonPaddingBottom),
                StyleId = "btnFloatingAction"
            };

            roundFloatingActionButton.SetBinding(
                IsVisibleProperty,
                nameof(pageModel.IsFloatingActionButtonVisible));
            roundFloatingActionButton.SetBinding(
                Button.TextProperty,
                nameof(pageModel.FloatingActionButtonText));
            roundFloatingActionButton.SetBinding(
                Button.ImageSourceProperty,
                nameof(pageModel.FloatingActionButtonIcon));
            roundFloatingActionButton.SetBinding(
                Button.CommandProperty,
                nameof(pageModel.FloatingActionButtonTappedCommand));

            return roundFloatingActionButton;
        }

        /// <summary>
        /// Default set is one floating button; subclasses override this to change or restyle the
        /// buttons.
        /// </summary>
        protected virtual IEnumerable<Button> GetFloatingActionButtons()
        {
            return new List<Button>
            {
                CreateFloatingActionButton()
            };
        }

        /// <summary>
        /// Before loading, nothing is done here, because InitializeAsync will create the content
        /// from the current template later.
        /// </summary>
        void OnLazyContentTemplateChanged()
        {
            if (((ILazyInitializeAsync)this).IsLoaded)
            {
                Content = (View)LazyContentTemplate.CreateContent();
            }
        }

        /// <summary>
        /// The parent chain may not exist yet when the page is not attached; the lookup then finds
        /// nothing and is tried again on the next change.
        /// </summary>
        void OnIsMultiSelectEnabledChanged()
        {
            if (parentNavigationPage == null)
            {
                for (Element parent = Parent; parent != null; parent = parent.Parent)
                {
                    if (parent is NavigationPage navigationPage)
                    {
                        parentNavigationPage = navigationPage;
                        break;
                    }
                }
            }

            if (parentNavigationPage != null)
            {
                // The navigation bar is hidden while multi-select is on and shown again when it
                // turns off.
                NavigationPage.SetHasNavigationBar(parentNavigationPage, !IsMultiSelectEnabled);
            }
        }

        /// <summary>
        /// Order from top: border line, optional feature header, last-sync row, a second border
        /// line shown only when the list is not empty, and the empty-list placeholder.
        /// </summary>
        View ListHeader()
        {
            var header = new StackLayout();

            header.Children.Add(new BorderLine());

            var featureHeader = CreateFeatureHeader();
            if (featureHeader != null)
            {
                header.Children.Add(featureHeader);
            }

            var lastSyncMessage = CreateLastSyncMessage();
            header.Children.Add(lastSyncMessage);

            var secondBorderLine = new BorderLine();
            secondBorderLine.SetBinding(IsVisibleProperty, nameof(pageModel.IsEmptyList), converter: new ReverseBooleanConverter());
            header.Children.Add(secondBorderLine);

            header.Children.Add(CreateEmptyListsView());

            return header;
        }

        /// <summary>
        /// The footer label is almost invisible (opacity 0.01, transparent text, font size 1) but
        /// still carries ListCount as its text under the lblEndOfList automation id.
        /// </summary>
        View ListFooter()
        {
            var label = new Label
            {
                Opacity = 0.01,
                TextColor = ColorPalette.Transparent,
                FontSize = 1,
                AutomationId = "lblEndOfList",
            };
            label.SetBinding(Label.TextProperty, nameof(pageModel.ListCount));

            return label;
        }

        StackLayout CreateLastSyncMessage()
        {
            var lastSyncTimeLabel = new Label
            {
                TextColor = ColorPalette.TextGray,
                FontSize = 15,
            };
            // TimeElapsedConverter receives two strings, the last-synced text and the syncing
            // text, to turn LastSynchronized into the label text.
            lastSyncTimeLabel.SetBinding(
                Label.TextProperty, nameof(pageModel.LastSynchronized),
                converter: new TimeElapsedConverter(StringResources.RidesPageLastSynced, StringResources.DialogSyncing));

            var lowConnectionSyncImage = new Image()
            {
                AutomationId = "btnSync",
                Margin = new Thickness(10, 0),
                Source = "IconSync.png",
                HeightRequest = 20,
                WidthRequest = 20
            };
            // The sync icon and the poor-data message below use opposite bindings on
            // IsLowConnectivity, so exactly one of them is visible.
            lowConnectionSyncImage.SetBinding(IsVisibleProperty, nameof(pageModel.IsLowConnectivity), converter: new ReverseBooleanConverter());

            var lowConnectionMessageLabel = new Label
            {
                TextColor = ColorPalette.Gray,
                Text = StringResources.RidesPagePoorData,
            };

            lowConnectionMessageLabel.SetBinding(IsVisibleProperty, nameof(pageModel.IsLowConnectivity));

            var lastSyncMessageStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Spacing = 0,
                Padding = 10,
                Children =
                {
                    lastSyncTimeLabel, lowConnectionSyncImage, lowConnectionMessageLabel
                }
            };
            // The whole row is hidden for unauthenticated users, and tapping it runs the same
            // RefreshCommand as pull-to-refresh.
            lastSyncMessageStack.SetBinding(IsVisibleProperty, "AuthenticationService.IsUserAuthenticated");
            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, nameof(pageModel.RefreshCommand));
            lastSyncMessageStack.GestureRecognizers.Add(tapGestureRecognizer);

            return lastSyncMessageStack;
        }

        /// <summary>
        /// Visible only while IsEmptyList is true; the placeholder strings and icon are read once
        /// here, so later changes on the model do not update them.
        /// </summary>
        View CreateEmptyListsView()
        {
            var container = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(60, 80, 60, 0),
                Padding = 0
            };

            container.SetBinding(IsVisibleProperty, nameof(pageModel.IsEmptyList));
            container.Children.Add(CreateIndividualEmptyListView(pageModel.EmptyListPlaceholderText, pageModel.EmptyListAdditionalDetailPlaceholderText, pageModel.EmptyListPlaceholderIcon));

            return container;
        }

        View CreateIndividualEmptyListView(string text, string additionalDetailText, string imageResource)
        {
            Grid container = new Grid
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                RowSpacing = 20,
                RowDefinitions = {
                    new RowDefinition() { Height = GridLength.Auto},
                    new RowDefinition() { Height = GridLength.Auto}
                },
                ColumnDefinitions = {
                    new ColumnDefinition() { Width = GridLength.Auto }
                }
            };

            // The grid's automation id is derived from the main placeholder text.
            container.AutomationId = text.GetLabelAutomationId();
            ColorableImage image = new ColorableImage
            {
                ColorableImageSource = new ColorableImageSource(imageResource),
                WidthRequest = 75,
                HeightRequest = 75,
                TintColor = ColorPalette.EmptyRidesTabIconGray,
                Aspect = Aspect.AspectFit
            };

            container.Children.Add(image, 0, 0);

            Label label = new Label
            {
                TextColor = ColorPalette.IconGray,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = text,
                FontSize = 16
            };

            container.Children.Add(label, 0, 1);

            // A third auto row is added only for non-blank detail text; null, empty or whitespace
            // leaves the grid with two rows.
            if (!string.IsNullOrWhiteSpace(additionalDetailText))
            {
                container.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                Label additionalDetailLabel = new Label
                {
                    TextColor = ColorPalette.IconGray,
                    HorizontalTextAlignment = TextAlignment.Center,
                    Text = additionalDetailText
                };

                container.Children.Add(additionalDetailLabel, 0, 2);
            }

            return container;
        }


        Grid GetFloatingActionButtonGrid()
        {
            var container = new Grid
            {
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.End,
                ColumnSpacing = 0,
                RowSpacing = 0,
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto },
                }
            };

            // The grid itself ignores touches, so taps reach the list underneath, while
            // CascadeInputTransparent false keeps the buttons inside it tappable.
            container.InputTransparent = true;
            container.CascadeInputTransparent = false;
            return container;
        }

        ActiveAlertBannerView AddDataSignalBar()
        {
            // The banner is resolved from the container rather than constructed here, then
            // stretched across the width and pinned to the top.
            var signalBar = AppIoC.Resolve<ActiveAlertBannerView>();
            signalBar.HorizontalOptions = LayoutOptions.FillAndExpand;
            signalBar.VerticalOptions = LayoutOptions.Start;

            return signalBar;
        }
    }
}
