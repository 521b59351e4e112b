/*
 * Drives a detail page for one activity list item, such as a post, an event or a collection, which
 * may be opened from another detail page as a child. OnNavigatingTo takes the item and an optional
 * parent page model from ActivityItemDetailsPageModelArguments. It then subscribes to event
 * repository and post deletion messages, builds the image list, starts loading child content in
 * the background and works out whether the signed-in rider shared the item. The commands act on
 * Item: liking and favoriting change its fields before the service call and roll them back on
 * failure, while edit, delete, save a copy and report are offered through a more menu that depends
 * on ownership. Child pages form a chain through ParentPageModel, which ShowMapCommand walks to
 * rebuild drawer view models for the map, and a successful delete or report goes back with a
 * PostDeletedResult. OnClosing removes the message subscriptions that OnNavigatingTo made.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using DalleVik.Portable;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Controllers;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.Models.Parameters;
using DalleVik.Portable.Models.V2;
using PlannedRide = DalleVik.Portable.Models.V2.PlannedRide;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.Events;
using DalleVik.Portable.Services.Favorites;
using DalleVik.Portable.Services.Share;
using DalleVik.Portable.Synchronizer2;
using Splat;
using Xamarin.Essentials;
using EntityType = DalleVik.Portable.Models.EntityType;
using Event = DalleVik.Portable.Models.Event;

namespace DalleVik.Portable.PageModels
{
    /// <summary>
    /// Most visible state is derived from Item, ParentPageModel and ItemBelongsToUser. The setters
    /// of those three raise change notifications for the computed properties that read them, so a
    /// new computed property that depends on them must also be notified from those setters.
    /// </summary>
    public class ActivityItemDetailsPageModel : PageModelBase, IEnableLogger
    {
        /// <summary>
        /// Tab indexes; OnNavigatingTo resets SelectedTabIndex to AboutIndex each time the page is
        /// entered.
        /// </summary>
        public const int AboutIndex = 0;
        public const int RateIndex = 1;
        private readonly INavigationService navigationService;
        private readonly ICommunityService communityService;
        private readonly IEntityTypeProcessorService entityTypeProcessorService;
        private readonly IEventHub eventHub;
        private readonly IUserDialogs userDialogs;
        private readonly ICommunityServiceClient communityServiceClient;
        private readonly IAuthenticationService authenticationService;
        private readonly IEventService eventService;
        private readonly ISynchronizer synchronizer;
        private readonly IFavoritesService favoritesService;
        private readonly ITopDrawerNavigationService topDrawerNavigationService;
        private readonly IReshareService<ActivityFeedItem> activityItemReshareService;
        private readonly IFeedbackService feedbackService;
        private readonly IRideTypeService rideTypeService;
        private readonly IMainMapController mapController;
        private readonly IThreadInvocationHelper threadHelper;
        /// <summary>
        /// These are factories rather than instances: ShowMapCommand calls each one once for every
        /// ancestor drawer view model it builds, so each view model gets whatever the factory
        /// returns at that moment.
        /// </summary>
        private readonly Func<IVehicleDisplayService> vehicleDisplayService;
        private readonly Func<IConfigurationService> configurationService;
        private readonly Func<IExternalShareService> shareService;
        private readonly Func<IFeatureService> featureService;
        private readonly Func<IReshareService<Event>> eventShareService;

        /// <summary>
        /// Backing fields for commands that are created on the first read of their property and
        /// reused after that, so bindings keep seeing the same instance.
        /// </summary>
        private ICommand flyByCommand;
        private ICommand launchNavigationCommand;
        private ICommand launchExternalUrlCommand;
        private ICommand showMapCommand;
        private CommandEx childItemTappedCommand;
        private CommandEx ratingChangedCommand;
        private CommandEx moreMenuCommand;
        private ICommand shareTappedCommand;
        private ICommand favoriteTappedCommand;

        /// <summary>
        /// Tokens returned by SubscribeToMessages; UnsubscribeFromMessages passes them back and
        /// nulls them, so a second unsubscribe does nothing.
        /// </summary>
        private object eventRepoUpdatedMessageToken;
        private object eventDeletedMessageToken;

        private bool itemBelongsToUser;
        private ActivityListItem item;
        /// <summary>
        /// Page this one was opened from when it shows a child of a collection or event, or null
        /// for a top-level item. IsChildItem, ShowMapCommand and GetCanSaveACopy all read this
        /// link, and ShowMapCommand follows it up the whole chain.
        /// </summary>
        private ActivityItemDetailsPageModel parentPageModel;
        private IEnumerable<ActivityDetailImage> images;
        private IEnumerable<CollectionItemViewModel> itemChildren;
        private int selectedTabIndex;
        /// <summary>
        /// Set by the DeletePostMessage handler; RemoveScreenFromStack reads it and clears it.
        /// </summary>
        private bool needToRemoveScreen;
        private UserProfileDetail profile;

        /// <summary>
        /// Only stores the dependencies; nothing is loaded until OnNavigatingTo supplies the item.
        /// </summary>
        public ActivityItemDetailsPageModel(
            INavigationService navigationService,
            ICommunityService communityService,
            IEntityTypeProcessorService entityTypeProcessorService,
            IEventHub eventHub,
            IUserDialogs userDialogs,
            ICommunityServiceClient communityServiceClient,
            IAuthenticationService authenticationService,
            IEventService eventService,
            ISynchronizer synchronizer,
            IFavoritesService favoritesService,
            ITopDrawerNavigationService topDrawerNavigationService,
            Func<IVehicleDisplayService> vehicleDisplayService,
            Func<IConfigurationService> configurationService,
            Func<IExternalShareService> shareService,
            Func<IFeatureService> featureService,
            Func<IReshareService<Event>> eventShareService,
            IReshareService<ActivityFeedItem> activityItemReshareService,
            IFeedbackService feedbackService,
            IRideTypeService rideTypeService,
            IMainMapController mapController,
            IThreadInvocationHelper threadHelper)
        {
            this.navigationService = navigationService;
            this.communityService = communityService;
            this.entityTypeProcessorService = entityTypeProcessorService;
            this.eventHub = eventHub;
            this.userDialogs = userDialogs;
            this.communityServiceClient = communityServiceClient;
            this.authenticationService = authenticationService;
            this.eventService = eventService;
            this.synchronizer = synchronizer;
            this.topDrawerNavigationService = topDrawerNavigationService;
            this.vehicleDisplayService = vehicleDisplayService;
            this.configurationService = configurationService;
            this.shareService = shareService;
            this.featureService = featureService;
            this.eventShareService = eventShareService;
            this.favoritesService = favoritesService;
            this.activityItemReshareService = activityItemReshareService;
            this.feedbackService = feedbackService;
            this.rideTypeService = rideTypeService;
            this.mapController = mapController;
            this.threadHelper = threadHelper;
        }

        /// <summary>
        /// True when the signed-in rider's id matches the id of the item's sharer; set in
        /// OnNavigatingTo. A change re-notifies the more menu, like, share and menu-visibility
        /// bindings.
        /// </summary>
        public bool ItemBelongsToUser
        {
            get => this.itemBelongsToUser;
            private set
            {
                if (this.itemBelongsToUser == value)
                    return;

                this.itemBelongsToUser = value;
                this.RaisePropertyChanged(() => this.MoreMenuCommand);
                this.RaisePropertyChanged(() => this.IsLikeable);
                this.RaisePropertyChanged(() => this.IsShareable);
                this.RaisePropertyChanged(() => this.ShowMoreMenu);
                this.RaisePropertyChanged(() => this.ItemBelongsToUser);
            }
        }

        public ActivityListItem Item
        {
            get => this.item;
            // Only assigning a different item raises these notifications; editing fields of the
            // current item does not pass through this setter.
            protected set
            {
                if (Equals(this.item, value))
                    return;

                this.item = value;
                this.RaisePropertyChanged(() => this.MoreMenuCommand);
                this.RaisePropertyChanged(() => this.RatingIsVisible);
                this.RaisePropertyChanged(() => this.ShowMoreMenu);
                this.RaisePropertyChanged(() => this.Item);
            }
        }

        public ActivityItemDetailsPageModel ParentPageModel
        {
            get => this.parentPageModel;
            // Setting a parent makes the item count as a child, which changes the rating, like,
            // share, favorite and menu visibility, so each of them is re-notified.
            private set
            {
                if (Equals(this.parentPageModel, value))
                    return;

                this.parentPageModel = value;
                this.RaisePropertyChanged(() => this.IsChildItem);
                this.RaisePropertyChanged(() => this.RatingIsVisible);
                this.RaisePropertyChanged(() => this.IsLikeable);
                this.RaisePropertyChanged(() => this.IsShareable);
                this.RaisePropertyChanged(() => this.IsFavoriteable);
                this.RaisePropertyChanged(() => this.MoreMenuCommand);
                this.RaisePropertyChanged(() => this.ParentPageModel);
            }
        }

        public bool IsChildItem => this.ParentPageModel != null;

        public IEnumerable<ActivityDetailImage> Images
        {
            get => this.images;
            private set
            {
                if (Equals(this.Images, value))
                    return;

                this.images = value;
                this.RaisePropertyChanged(() => this.Images);
            }
        }

        /// <summary>
        /// Child entries of an event or collection, filled by LoadChildContent after the page
        /// opens. It stays null until that load finishes, for other entity types, and when the load
        /// fails.
        /// </summary>
        public IEnumerable<CollectionItemViewModel> ItemChildren
        {
            get
            {
                return this.itemChildren;
            }

            private set
            {
                if (Equals(this.ItemChildren, value))
                    return;

                this.itemChildren = value;
                this.RaisePropertyChanged(() => this.ItemChildren);
            }
        }

        public int SelectedTabIndex
        {
            get => this.selectedTabIndex;
            set
            {
                if (this.selectedTabIndex == value)
                    return;

                this.selectedTabIndex = value;
                this.RaisePropertyChanged(() => this.SelectedTabIndex);
            }
        }

        /// <summary>
        /// Read from the ride type service on each access; no change notification is raised for it
        /// here.
        /// </summary>
        public bool IsSnowMode => this.rideTypeService.CurrentRideType == AppSku.SNO;

        /// <summary>
        /// Gets a value indicating whether we need the parent screen for this page to be removed from the nav stack
        /// </summary>
        private bool NeedToRemoveScreen
        {
            get => this.needToRemoveScreen;
            set
            {
                if (this.needToRemoveScreen == value)
                {
                    return;
                }

                this.needToRemoveScreen = value;
                this.RaisePropertyChanged(() => this.NeedToRemoveScreen);
            }
        }

        /// <summary>
        /// Removes what we consider to be the Parent Screen when navigating from the nav stack.
        /// (Applicable for when we have navigated to this page from another detail page model.)
        /// </summary>
        public async Task RemoveScreenFromStack()
        {
            if (this.NeedToRemoveScreen)
            {
                // The flag is cleared before navigating back so that a second call does not go
                // back a second time. The result carries this item's Guid, in the same shape as
                // the results of the delete and report paths.
                this.NeedToRemoveScreen = false;

                var result = new PostDeletedResult()
                {
                    CommunityItemId = this.Item.Guid,
                };
                await this.navigationService.GoBack(result, false);
            }
        }

        /// <summary>
        /// A guest is asked to log in first. Nothing is sent when the rating did not change, for
        /// example old 3 and new 3.
        /// </summary>
        public ICommand RatingChangedCommand => this.ratingChangedCommand ?? (this.ratingChangedCommand = new CommandEx(async parameter =>
        {
            if (this.Item != null)
            {
                // Any parameter that is not RatingChangedCommandArguments makes this cast throw.
                var args = (RatingChangedCommandArguments)parameter;

                var loggedIn = await this.authenticationService.EnsureLoggedIn(StringResources.GuestLogInToRateCommunityItem);
                if (loggedIn && args.OldRating != args.NewRating)
                {
                    try
                    {
                        // The ratings returned by the server replace the item's Rating; a null
                        // result leaves Rating null.
                        var rateResult = await this.communityService.RateCommunityItem(this.Item.Guid, args.NewRating);
                        this.Item.Rating = rateResult?.Ratings;

                        // A favorited item also has a stored copy in favorites, so the feed item
                        // is rebuilt from the list item and upserted to carry the new rating.
                        if (this.Item.IsFavoritedByUser)
                        {
                            this.Item.UpdateFeedItem();
                            await this.favoritesService.UpsertFavorite(this.Item.ActivityFeedItem);
                        }

                        this.TagActivityDetailsEvent(AnalyticsEventTags.CommunityItem.RateItem, new Dictionary<string, string> { { "number of stars", args.NewRating.ToString() } });
                    }
                    catch
                    {
                        // On failure the user's previous star value is restored; when no Rating
                        // exists, an empty one is assigned so the binding still has an object.
                        await this.userDialogs.AlertAsync(StringResources.ActivityItemDetailsErrorRating, StringResources.AlertTitleError);
                        if (this.Item.Rating != null)
                        {
                            this.Item.Rating.MyRating = args.OldRating;
                        }
                        else
                        {
                            this.Item.Rating = new Rating();
                        }
                    }
                }
            }
        }));

        public bool IsAuthenticated => this.authenticationService.IsUserAuthenticated;

        /// <summary>
        /// The parameter is the fly-by URL string. The analytics tag differs between top-level and
        /// child pages, and the URL then opens in the in-app web view titled with the item name.
        /// </summary>
        public ICommand FlyByCommand => this.flyByCommand ?? (this.flyByCommand = new CommandEx(async parameter =>
        {
            var url = (string)parameter;

            if (this.ParentPageModel == null)
            {
                App.Localytics.TagEvent(AnalyticsEventTags.CommunityItem.TapAyvriPlayback);
            }
            else
            {
                App.Localytics.TagEvent(AnalyticsEventTags.CommunityItemChildDetail.TapAyvriPlayback);
            }

            var navigationArguments = new WebViewArguments
            {
                Title = this.Item.Name,
                Url = url,
            };
            await this.navigationService.NavigateTo<WebViewPageModel>(navigationArguments);
        }));

        /// <summary>
        /// The parameter is any ILatLon; the device map app opens with driving directions to it.
        /// Any exception, including one caused by a parameter that is not an ILatLon, is logged as
        /// a warning and does not leave the command.
        /// </summary>
        public ICommand LaunchNavigationCommand => this.launchNavigationCommand ?? (this.launchNavigationCommand = new CommandEx(async parameter =>
        {
            try
            {
                var coordinate = parameter as ILatLon;
                await Xamarin.Essentials.Map.OpenAsync(new Location(coordinate.Latitude, coordinate.Longitude), new MapLaunchOptions { NavigationMode = NavigationMode.Driving });
                this.TagActivityDetailsEvent(AnalyticsEventTags.CommunityItem.NavigateToEventStart, null);
            }
            catch (Exception ex)
            {
                this.Log().Warn(ex, "Failed launching navigation to event.");
            }
        }));

        public ICommand LaunchExternalUrlCommand => this.launchExternalUrlCommand ?? (this.launchExternalUrlCommand = new CommandEx(async parameter =>
        {
            try
            {
                // Run without await so we don't block input
                var url = parameter as string;
                // Starting the task before tagging lets the analytics call run while the URI
                // opens, and awaiting it afterwards still routes its failure into the catch below.
                var task = this.NavigateToExternalUri(url);

                this.TagActivityDetailsEvent(AnalyticsEventTags.CommunityItem.TapEventUrl, null);
                await task;
            }
            catch (Exception ex)
            {
                this.Log().Warn(ex, "Failed navigating to event URL.");
            }
        }));

        /// <summary>
        /// Shows the item on the main map. A loading indicator covers the data gathering, and
        /// modelsToSelect collects the models the map should select.
        /// </summary>
        public ICommand ShowMapCommand => this.showMapCommand ?? (this.showMapCommand = new CommandEx(async parameter =>
        {
            this.userDialogs.ShowLoading();

            try
            {
                CollectionContents results = null;
                var modelsToSelect = new List<ModelBase>();

                // Detect if this is a collection, as we need to populate the ride on map with the data
                if (this.Item.Model is Collection)
                {
                    results = new CollectionContents();

                    var items = this.ItemChildren.Select(x => x.Model);
                    results.AddRange(items);

                    modelsToSelect.AddRange(items.Where(m => !(m is Collection)));
                }

                var drawerArgs = new ActivityItemDrawerViewModelArguments(this.Item, results);

                // A child page needs the whole path back to the root. The loop follows
                // ParentPageModel links and builds and initialises one drawer view model per
                // ancestor, using that ancestor's item and its loaded children.
                if (this.IsChildItem)
                {
                    var parentViewModelList = new List<ActivityItemDrawerViewModel>();

                    var parentPageModel = this.ParentPageModel;
                    while (parentPageModel != null)
                    {
                        var parentTopDrawerViewModel = new ActivityItemDrawerViewModel(
                            this.vehicleDisplayService(),
                            this.authenticationService,
                            this.userDialogs,
                            this.configurationService(),
                            this.shareService(),
                            this.eventHub,
                            this.topDrawerNavigationService,
                            this.featureService(),
                            this.navigationService,
                            this.communityServiceClient,
                            this.communityService,
                            this.synchronizer,
                            this.eventShareService(),
                            this.favoritesService,
                            this.entityTypeProcessorService,
                            this.eventService,
                            this.activityItemReshareService,
                            this.feedbackService,
                            this.mapController,
                            this.threadHelper);

                        var parentCollection = parentPageModel.ItemChildren?.Select(i => i.Model);
                        await parentTopDrawerViewModel.OnNavigatedTo(new ActivityItemDrawerViewModelArguments(parentPageModel.Item, parentCollection));
                        parentViewModelList.Add(parentTopDrawerViewModel);

                        parentPageModel = parentPageModel.ParentPageModel;
                    }

                    // The walk collects the nearest parent first, so reversing puts the root
                    // first. Each later view model then gets its predecessor's item as ParentModel
                    // and is pushed in that order; for example, root A is pushed first, then
                    // collection B with ParentModel A.
                    parentViewModelList.Reverse();
                    for (int i = 0; i < parentViewModelList.Count; i++)
                    {
                        var viewmodel = parentViewModelList[i];
                        if (i > 0)
                        {
                            viewmodel.ParentModel = parentViewModelList[i - 1].ActivityListItem;
                        }

                        this.topDrawerNavigationService.Push(viewmodel);
                    }

                    // On a child page, only the child item itself is selected.
                    modelsToSelect.Add(this.Item.Model);
                }
                else
                {
                    // A top-level item fetches all its descendant models from the service instead.
                    // A failure here only loses the selection, and network failures are not
                    // logged.
                    try
                    {
                        var children = await this.communityService.GetAllActivityFeedItemChildrenModels(this.Item.ActivityFeedItem);
                        if (children != null)
                        {
                            modelsToSelect.AddRange(children);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Get any child content if possible for selection
                        if (!ex.IsNetworkException())
                        {
                            this.Log().Warn(ex, "Failed to retrieve contents of a collection within an event for display on the map.");
                        }
                    }
                }

                // The indicator is hidden before the map call and again in finally, so it is not
                // showing while the map call runs and is also gone after any failure.
                this.userDialogs.HideLoading();

                await this.mapController.ShowActivityFeedItemOnMap(drawerArgs, this.IsChildItem, this.Item.ActivityFeedItem, modelsToSelect);
            }
            catch (Exception ex)
            {
                if (!ex.IsNetworkException())
                {
                    this.Log().Warn(ex, "Error displaying community content on map.");
                }
            }
            finally
            {
                this.userDialogs.HideLoading();
            }

            // This tag sits after the try, so the show-on-map event is recorded whether or not the
            // map call succeeded.
            if (this.ParentPageModel == null)
            {
                this.TagActivityDetailsEvent(AnalyticsEventTags.CommunityItem.ShowOnMap, null);
            }
            else
            {
                this.TagActivityDetailsEvent(AnalyticsEventTags.CommunityItemChildDetail.ShowOnMap, null);
            }
        }));

        /// <summary>
        /// Builds a child list item from the tapped entry's model and opens another instance of
        /// this page with this page model as its parent, which adds one link to the parent chain.
        /// </summary>
        public CommandEx ChildItemTappedCommand => this.childItemTappedCommand ?? (this.childItemTappedCommand = new CommandEx(async parameter =>
        {
            var childModel = ((CollectionItemViewModel)parameter).Model;
            var childItem = this.entityTypeProcessorService.CreateChildActivityListItemFromModel(this.Item, childModel);

            var navigationArguments = new ActivityItemDetailsPageModelArguments(childItem, this);
            await this.navigationService.NavigateTo<ActivityItemDetailsPageModel>(navigationArguments);

            this.TagActivityDetailsEvent(AnalyticsEventTags.CommunityItem.TapChildItem, new Dictionary<string, string> { { "child item type", childItem.EntityType.ToString() } });
        }));

        /// <summary>
        /// Builds the action sheet from ownership. Owners get edit and delete, worded as edit event
        /// and cancel event for events; others get report, plus save a copy when GetCanSaveACopy
        /// allows it. A cancel entry with an empty action always comes last.
        /// </summary>
        public CommandEx MoreMenuCommand => this.moreMenuCommand ?? (this.moreMenuCommand = new CommandEx(parameter =>
        {
            this.TagActivityDetailsEvent(AnalyticsEventTags.CommunityItem.TapMoreMenu, null);

            var config = new ActionSheetConfig();

            if (this.ItemBelongsToUser)
            {
                var enableEditPost = StringResources.EditText;
                var enableDeletePost = StringResources.ActionSheetDeletePost;
                if (this.Item.EntityType == EntityType.Event)
                {
                    enableEditPost = StringResources.CreateEventPageTitleEditMode;
                    enableDeletePost = StringResources.CancelEvent;
                }

                config.Add(enableEditPost, async () =>
                    {
                        this.AnalyticsTagMoreMenuItemChosen("edit post");
                        await this.Edit();
                    });

                config.Add(enableDeletePost, () =>
                    {
                        this.AnalyticsTagMoreMenuItemChosen("delete post");
                        this.DeletePost();
                    });
            }
            else
            {
                if (this.GetCanSaveACopy())
                {
                    config.Add(StringResources.ActionSheetSaveACopy, async () =>
                    {
                        this.AnalyticsTagMoreMenuItemChosen("save a copy");
                        await this.SaveACopy();
                    });
                }

                config.Add(StringResources.ActionSheetReportPost, async () =>
                {
                    this.AnalyticsTagMoreMenuItemChosen("report abuse");
                    await this.ReportPost();
                });
            }

            config.Add(StringResources.ActionSheetCancel, () =>
            {
            });

            this.userDialogs.ActionSheet(config);
        }));

        /// <summary>
        /// Reshares a new ActivityFeedItem built from only the item's Guid, tags analytics
        /// separately for top-level and child pages, and then may show the feedback prompt.
        /// </summary>
        public ICommand ShareTappedCommand => this.shareTappedCommand ?? (this.shareTappedCommand = new CommandEx(
            async () =>
            {
                var shareItem = new ActivityFeedItem(this.Item.Guid);
                await this.activityItemReshareService.Reshare(shareItem);

                if (this.ParentPageModel == null)
                {
                    this.TagActivityDetailsEvent(AnalyticsEventTags.CommunityItem.ShareItem, null);
                }
                else
                {
                    this.TagActivityDetailsEvent(AnalyticsEventTags.CommunityItemChildDetail.ShareItem, null);
                }

                await this.feedbackService.TriggerPopup();
            }));

        public ICommand FavoriteTappedCommand => this.favoriteTappedCommand ?? (this.favoriteTappedCommand = new CommandEx(
            async parameter =>
            {
                // The flag flips before the service call so the UI responds at once.
                // previousIsFavoritedByUser decides between add and remove and is the value the
                // catch restores.
                var previousIsFavoritedByUser = this.Item.IsFavoritedByUser;
                try
                {
                    var loggedIn = await this.authenticationService.EnsureLoggedIn(StringResources.GuestLogInToFavoriteEvents);
                    if (!loggedIn)
                    {
                        return;
                    }

                    this.Item.IsFavoritedByUser = !this.Item.IsFavoritedByUser;
                    if (previousIsFavoritedByUser)
                    {
                        // Removal uses the list item's Guid when it wraps a feed item and the
                        // model's Guid otherwise, matching the object that AddFavorite stores
                        // below.
                        await this.favoritesService.RemoveFavorite(this.Item.ActivityFeedItem != null ? this.Item.Guid : this.Item.Model.Guid);

                        App.Localytics.TagEvent(AnalyticsEventTags.CommunityItem.UnFavoriteItem, new Dictionary<string, string> { { "content type", this.Item.EntityType.ToString() } });
                    }
                    else
                    {
                        // Stores the feed item when there is one, otherwise the bare model.
                        await this.favoritesService.AddFavorite(this.Item.ActivityFeedItem ?? (ModelBase)this.Item.Model);

                        if (this.ParentPageModel == null)
                        {
                            App.Localytics.TagEvent(AnalyticsEventTags.CommunityItem.FavoriteItem, new Dictionary<string, string> { { "content type", this.Item.EntityType.ToString() } });
                        }
                        else
                        {
                            App.Localytics.TagEvent(AnalyticsEventTags.CommunityItemChildDetail.FavoriteItem, new Dictionary<string, string> { { "content type", this.Item.EntityType.ToString() } });
                        }
                    }

                    await this.feedbackService.TriggerPopup();
                }
                catch (Exception ex)
                {
                    this.Item.IsFavoritedByUser = previousIsFavoritedByUser;

                    this.Log().Warn(ex, "Failed to toggle favorite item.");
                }
            }));

        /// <summary>
        /// Rating shows only for a top-level item that is not an event, such as a collection opened
        /// from the feed; it never shows on a child page or for an event.
        /// </summary>
        public bool RatingIsVisible
        {
            get
            {
                if (this.Item == null || this.IsChildItem)
                {
                    return false;
                }

                return !(this.Item.EntityType is EntityType.Event);
            }
        }

        /// <summary>
        /// Like is hidden on child pages and on the user's own items.
        /// </summary>
        public bool IsLikeable => !this.IsChildItem && !this.ItemBelongsToUser;

        /// <summary>
        /// Reduces to: a top-level item is always shareable, and a child item only when the user
        /// owns it.
        /// </summary>
        public bool IsShareable => !this.IsChildItem || (this.IsChildItem && this.ItemBelongsToUser);

        public bool IsFavoriteable => !this.IsChildItem;

        /// <summary>
        /// The menu shows for owners, and for any signed-in user once an item is loaded.
        /// </summary>
        public bool ShowMoreMenu => this.ItemBelongsToUser || (this.Item != null && this.IsAuthenticated);

        public override async Task OnAppearing()
        {
            // Caches the current profile only if none is cached yet, then runs the base behaviour.
            this.LoadProfile();
            await base.OnAppearing();
        }

        public override async Task OnNavigatingTo(object parameter)
        {
            await base.OnNavigatingTo(parameter);

            // Any other parameter type is a usage error and throws ArgumentException. A null Item
            // in valid arguments instead leaves the page empty and without subscriptions.
            if (parameter is ActivityItemDetailsPageModelArguments args)
            {
                this.Item = args.Item;
                this.ParentPageModel = args.ParentPageModel;
            }
            else
            {
                throw new ArgumentException("Parameter must be of type '" + nameof(ActivityItemDetailsPageModelArguments) + "'.", nameof(parameter));
            }

            if (this.Item == null)
            {
                return;
            }

            // Subscribing only once a non-null item is known keeps the handlers from reading
            // Item.Model on a page with no item.
            this.SubscribeToMessages();

            // Links the event model back to the community post it was opened from.
            if (this.Item.Model is Event model)
            {
                model.AssociatedCommunityPostId = this.Item.Guid;
            }

            if (this.Item.Model is PlannedRide plannedRide)
            {
                // Whether estimated ride time is shown follows a feature flag. This sets a static
                // setting, so it applies wherever PlannedRideDisplaySettings is read.
                PlannedRideDisplaySettings.EstTimeOn = this.featureService().IsRouteEstimatedRideTimeEnabled();
            }

            this.PopulateImages();

            // Child content loads in the background; navigation continues without waiting, and
            // ItemChildren is set when the load finishes.
            TaskExtensions.Forget(this.LoadChildContent());

            this.SelectedTabIndex = AboutIndex;

            // Ownership is decided by comparing rider ids; without a signed-in profile or sharer
            // info, the item is treated as not owned.
            var profile = this.authenticationService.CurrentAuthenticatedUserProfile;
            if (profile != null && this.Item.SharedByRiderInfo != null)
            {
                this.ItemBelongsToUser = profile.RiderId == this.Item.SharedByRiderInfo.RiderId;
            }
            else
            {
                this.ItemBelongsToUser = false;
            }

            // Not awaited, so IsFavoritedByUser may update after navigation has completed.
            this.CheckIfFavoritedAsync();
        }

        public override Task OnClosing()
        {
            // Drops the message subscriptions so their handlers stop updating this page's item
            // once it closes.
            this.UnsubscribeFromMessages();
            return base.OnClosing();
        }

        /// <summary>
        /// Flips the like flag and changes the count before calling the service. For example, 4
        /// likes become 5 and LikeType.Like is sent; an unlike turns 5 into 4 and sends
        /// LikeType.Unknown.
        /// </summary>
        public CommandEx ToggleLikeCommand
        {
            get
            {
                return new CommandEx(async param =>
                {
                    var loggedIn = await this.authenticationService.EnsureLoggedIn(StringResources.GuestLogInToLikeCommunityItem);
                    if (!loggedIn)
                    {
                        return;
                    }

                    this.Item.IsLikedByUser = !this.Item.IsLikedByUser;

                    if (this.Item != null)
                    {
                        LikeType likeTypeForClient;

                        if (this.Item.IsLikedByUser)
                        {
                            this.Item.Likes++;
                            likeTypeForClient = LikeType.Like;

                            if (this.ParentPageModel == null)
                            {
                                App.Localytics.TagEvent(AnalyticsEventTags.CommunityItem.LikeItem, new Dictionary<string, string> { { "content type", this.Item.EntityType.ToString() } });
                            }
                            else
                            {
                                App.Localytics.TagEvent(AnalyticsEventTags.CommunityItemChildDetail.LikeItem, new Dictionary<string, string> { { "content type", this.Item.EntityType.ToString() } });
                            }
                        }
                        else
                        {
                            this.Item.Likes--;
                            likeTypeForClient = LikeType.Unknown;
                        }

                        try
                        {
                            await this.communityService.LikeCommunityItem(this.Item, likeTypeForClient);
                        }
                        catch (Exception)
                        {
                            // The server did not take it, so the flag and count go back.
                            this.Item.IsLikedByUser = likeTypeForClient != LikeType.Like;
                            this.Item.Likes += likeTypeForClient == LikeType.Like ? -1 : 1;
                            throw;
                        }

                        // Reached only after the service accepted the change; a favorited item's
                        // stored copy is refreshed so it carries the new like state.
                        if (this.Item.IsFavoritedByUser)
                        {
                            this.Item.UpdateFeedItem();
                            await this.favoritesService.UpsertFavorite(this.Item.ActivityFeedItem);
                        }

                        await this.feedbackService.TriggerPopup();
                    }
                });
            }
        }

        protected UserProfileDetail Profile
        {
            get => this.profile;
            set
            {
                if (Equals(this.profile, value))
                    return;

                this.profile = value;
                this.RaisePropertyChanged(() => this.Profile);
            }
        }

        protected void LoadProfile()
        {
            // Keeps the first profile it caches; later calls do not replace it, even if the
            // signed-in profile changes.
            if (this.Profile == null)
            {
                this.Profile = this.authenticationService.CurrentAuthenticatedUserProfile;
            }
        }

        /// <summary>
        /// Each image uses its URL and falls back to its path. A fly-by URL, when present, is
        /// inserted at index 0 and flagged; for example, two images plus a fly-by give three
        /// entries with the fly-by first.
        /// </summary>
        private void PopulateImages()
        {
            var images = this.Item.GetImages().Select(i => new ActivityDetailImage() { Url = i.ImageUrl ?? i.ImagePath }).ToList();

            var flyByUrl = this.Item.GetFlyBy();
            if (flyByUrl != null)
            {
                images.Insert(0, new ActivityDetailImage() { Url = flyByUrl, IsFlyByUrl = true });
            }

            this.Images = images;
        }

        /// <summary>
        /// Calls TagActivityDetailsEvent with the chosen menu entry as the only extra attribute.
        /// </summary>
        private void AnalyticsTagMoreMenuItemChosen(string itemChosenName)
        {
            var attributes = new Dictionary<string, string>
            {
                { "item selected", itemChosenName },
            };
            this.TagActivityDetailsEvent(AnalyticsEventTags.CommunityItem.TapMoreMenuItem, attributes);
        }

        /// <summary>
        /// When a model exists, adds a content type attribute from the model's runtime type name,
        /// and creates the dictionary if the caller passed null. Callers must not pass a dictionary
        /// that already holds a "content type" key, because Add throws on a duplicate key.
        /// </summary>
        private void TagActivityDetailsEvent(string tag, Dictionary<string, string> attributes)
        {
            if (this.Item.Model != null)
            {
                if (attributes == null)
                {
                    attributes = new Dictionary<string, string>();
                }

                attributes.Add("content type", this.Item.Model.GetType().ToString());
            }

            App.Localytics.TagEvent(tag, attributes);
        }

        /// <summary>
        /// Requires login. Shows a loading indicator that finally always hides, then either a
        /// success alert naming the model or separate alerts for an unreachable network and for
        /// other failures; only the latter are logged as errors.
        /// </summary>
        private async Task SaveACopy()
        {
            var loggedIn = await this.authenticationService.EnsureLoggedIn(StringResources.GuestLogInToSaveACopy);
            if (loggedIn)
            {
                this.userDialogs.ShowLoading();

                try
                {
                    await this.communityServiceClient.PostCopySavedCommunityItem(this.Item.Guid.ToString());
                    this.userDialogs.Alert(string.Format(StringResources.SaveToCopySuccessMsg, this.Item.Model.Name), StringResources.SaveToCopySuccess, StringResources.OkButtonText);

                    await this.feedbackService.TriggerPopup();
                }
                catch (NetworkUnreachableException)
                {
                    await this.userDialogs.ShowAlertMessage(StringResources.TryAgainWithBetterConnectivity, StringResources.UnableToSaveACopy, StringResources.OkButtonText);
                    return;
                }
                catch (Exception ex)
                {
                    await this.userDialogs.ShowAlertMessage(StringResources.TryAgainLater, StringResources.UnableToSaveACopy, StringResources.OkButtonText);
                    this.Log().Error(ex, "Unable to save a copy of a community post");
                    return;
                }
                finally
                {
                    this.userDialogs.HideLoading();
                }
            }
        }

        private async Task Edit()
        {
            // An event opens the event editor as a modal, with a clone of the model and the flag
            // set to true; any other item opens the post preview page with this item.
            if (this.Item.EntityType is EntityType.Event)
            {
                var args = new CreateEventArguments(((Event)this.Item.Model).Clone(), true);
                await this.NavigateToModal<CreateEventInfoPageModel>(args, true);
            }
            else
            {
                await this.navigationService.NavigateTo<CommunityPreviewPostPageModel>(new CommunityPreviewPostPageModelArguments(this.Item));
            }
        }

        /// <summary>
        /// Events take the cancel-event path. Other posts ask for confirmation and delete the
        /// community post; only on success does the page go back with a PostDeletedResult, while a
        /// failure shows an alert and keeps the page open.
        /// </summary>
        private void DeletePost()
        {
            if (this.Item.EntityType is EntityType.Event)
            {
                this.DeleteEvent();
                return;
            }

            this.ConfirmAction(
                StringResources.OkButtonText,
                StringResources.CancelString,
                StringResources.ConfirmPostDeletionTitle,
                StringResources.ConfirmPostDeletionMsg,
                async () =>
                {
                    try
                    {
                        await this.communityService.DeleteCommunityPost(this.Item.Guid.ToString());
                    }
                    catch (NetworkUnreachableException)
                    {
                        await this.userDialogs.ShowAlertMessage(StringResources.TryAgainWithBetterConnectivity, StringResources.UnableToDeleteCommunityPost, StringResources.OkButtonText);
                        return;
                    }
                    catch (Exception ex)
                    {
                        await this.userDialogs.ShowAlertMessage(StringResources.TryAgainLater, StringResources.UnableToDeleteCommunityPost, StringResources.OkButtonText);
                        this.Log().Error(ex, "Unable to delete community post");
                        return;
                    }

                    var result = new PostDeletedResult()
                    {
                        CommunityItemId = this.Item.Guid,
                    };
                    await this.navigationService.GoBack(result, false);
                },
                () => Task.CompletedTask);
        }

        /// <summary>
        /// After confirmation, this deletes the local event, deletes the community post,
        /// synchronises the event and then goes back, whatever the outcome of the post deletion or
        /// the sync.
        /// </summary>
        private void DeleteEvent()
        {
            this.ConfirmAction(
                StringResources.OkButtonText,
                StringResources.CancelString,
                StringResources.CancelEventConfirmationTitle,
                StringResources.CancelEventConfirmationMessage,
                async () =>
                {
                    var eventToDelete = (Event)this.Item.Model;

                    // Deleting is an at most once thing, meaning if we try to delete something that isn't there, we don't care.
                    try
                    {
                        await this.eventService.DeleteEvent(eventToDelete);
                    }
                    catch (InvalidOperationException)
                    {
                        // This event might not be there if it was on another device we're not on, or if we locally deleted it and will sync right after this.
                    }

                    // A failure here only shows an alert; unlike DeletePost, the flow still goes
                    // on to sync and navigate back.
                    try
                    {
                        await this.communityService.DeleteCommunityPost(this.Item.Guid.ToString());
                    }
                    catch (NetworkUnreachableException)
                    {
                        await this.userDialogs.ShowAlertMessage(StringResources.TryAgainWithBetterConnectivity, StringResources.UnableToDeleteCommunityPost, StringResources.OkButtonText);
                    }
                    catch (Exception ex)
                    {
                        await this.userDialogs.ShowAlertMessage(StringResources.TryAgainLater, StringResources.UnableToDeleteCommunityPost, StringResources.OkButtonText);
                        this.Log().Error(ex, "Unable to delete community post");
                    }

                    // Sync post delete immediately
                    try
                    {
                        await this.synchronizer.Synchronize<Event>(eventToDelete.Guid, SyncType.CVC, false);
                    }
                    catch (Exception ex)
                    {
                        // Unable to sync the event but the cancelation went through
                        this.Log().Error(ex, "Unable to synchronize event");
                    }

                    // Reached in every case, so the previous page always receives the
                    // PostDeletedResult.
                    var result = new PostDeletedResult()
                    {
                        CommunityItemId = this.Item.Guid,
                    };
                    await this.navigationService.GoBack(result, false);
                },
                () => Task.CompletedTask);
        }

        /// <summary>
        /// Shows a confirm dialog and runs confirmedTask on OK, or alternativeTask on cancel when
        /// one is given. The method returns at once and the tasks run inside the dialog callback,
        /// so callers cannot await them.
        /// </summary>
        private void ConfirmAction(string okText, string cancelText, string title, string message, Func<Task> confirmedTask, Func<Task> alternativeTask = null)
        {
            var config = new ConfirmConfig
            {
                OkText = okText,
                CancelText = cancelText,
                Title = title,
                Message = message,
                OnAction = async (confirmed) =>
                {
                    if (confirmed)
                    {
                        await confirmedTask.Invoke();
                    }
                    else if (alternativeTask != null)
                    {
                        await alternativeTask.Invoke();
                    }
                },
            };

            this.userDialogs.Confirm(config);
        }

        /// <summary>
        /// Fills ItemChildren for events and collections only. Each returned model is paired by Id
        /// with the matching entry in the parent model's Items, or with null when none matches. Any
        /// failure is logged as a warning and leaves ItemChildren unchanged.
        /// </summary>
        private async Task LoadChildContent()
        {
            try
            {
                if (this.Item.EntityType == EntityType.Event)
                {
                    var eventModel = this.Item.Model as Event;
                    var eventResults = await this.communityService.GetEventCollectionContent(this.Item.Guid, eventModel.Guid);
                    if (eventResults != null)
                    {
                        var itemChildren = eventResults.Select(i =>
                        {
                            var imageResult = new CollectionItemViewModel
                            {
                                Model = i,
                                CollectionItem = eventModel.Items?.FirstOrDefault(item => item.Id == i.Guid),
                            };
                            return imageResult;
                        });
                        // Copying into a list runs the lazy Select and its Items lookups once,
                        // instead of on every enumeration by the view.
                        this.ItemChildren = new List<CollectionItemViewModel>(itemChildren);
                    }
                }
                else if (this.Item.EntityType == EntityType.Collection)
                {
                    var collectionModel = this.Item.Model as Collection;
                    var collectionContentsResult = await this.communityService.GetCollectionContent(this.Item.Guid, this.Item.ParentEventGuid, collectionModel.Guid);
                    if (collectionContentsResult != null)
                    {
                        var itemChildren = collectionContentsResult.Select(i =>
                        {
                            var imageResult = new CollectionItemViewModel
                            {
                                Model = i,
                                CollectionItem = collectionModel.Items?.FirstOrDefault(item => item.Id == i.Guid),
                            };
                            return imageResult;
                        });
                        this.ItemChildren = new List<CollectionItemViewModel>(itemChildren);
                    }
                }
            }
            catch (Exception ex)
            {
                this.Log().Warn(ex, "Could not load activity item content.");
            }
        }

        /// <summary>
        /// Logged-in users report through ReportPostOrUndo; only a non-null result leads back to
        /// the previous page with a PostDeletedResult. A network failure shows a connectivity
        /// alert, and any other failure is logged and shows the exception message.
        /// </summary>
        private async Task ReportPost()
        {
            var loggedInResult = await this.authenticationService.EnsureLoggedIn(StringResources.GuestLogInToReportAbuse);
            if (loggedInResult)
            {
                PostReportedResult result = null;
                try
                {
                    result = await this.communityService.ReportPostOrUndo(this.Item.Guid);
                }
                catch (Exception ex)
                {
                    if (ex.IsNetworkException())
                    {
                        await this.userDialogs.AlertAsync(StringResources.TryAgainWithBetterConnectivity, StringResources.UnableToReportPost);
                    }
                    else
                    {
                        this.Log().Warn(ex, "Failed to report post.");
                        await this.userDialogs.AlertAsync(ex.Message, StringResources.UnableToReportPost);
                    }
                }

                if (result != null)
                {
                    var postDeletedResult = new PostDeletedResult()
                    {
                        CommunityItemId = this.Item.Guid,
                    };
                    await this.navigationService.GoBack(postDeletedResult, false);
                }
            }
        }

        private void SubscribeToMessages()
        {
            // Repository updates for events are handled on the UI thread, and delete operations
            // are ignored; only updates whose Guid matches this item's model are acted on.
            this.eventRepoUpdatedMessageToken = this.eventHub.SubscribeOnUiThread<RepositoryUpdatedMessage<Event>>(async msg =>
            {
                if (msg.RepositoryOperation == RepositoryOperation.Delete)
                {
                    return;
                }

                // A match reloads the event, copies its name and description onto the list item,
                // and reloads child content in the background.
                if (msg.Guid == this.Item.Model.Guid)
                {
                    var ev = await this.eventService.GetEvent(msg.Guid);
                    this.Item.Model = ev;
                    this.Item.Name = ev.Name;
                    this.Item.Description = ev.Description;
                    TaskExtensions.Forget(this.LoadChildContent());
                }
            });

            this.eventDeletedMessageToken = this.eventHub.Subscribe<DeletePostMessage>(msg =>
            {
                // Any non-null message sets the flag, without checking which post it refers to.
                if (msg != null)
                {
                    this.NeedToRemoveScreen = true;
                }
            });
        }

        private void UnsubscribeFromMessages()
        {
            if (this.eventRepoUpdatedMessageToken != null)
            {
                this.eventHub.Unsubscribe<RepositoryUpdatedMessage<Event>>(this.eventRepoUpdatedMessageToken);
                this.eventRepoUpdatedMessageToken = null;
            }

            if (this.eventDeletedMessageToken != null)
            {
                this.eventHub.Unsubscribe<DeletePostMessage>(this.eventDeletedMessageToken);
                this.eventDeletedMessageToken = null;
            }
        }

        /// <summary>
        /// Examples: a top-level collection gives true; an event gives false; a child of an event
        /// gives false; a child of a collection that has a ParentEventGuid gives false; a child of
        /// a standalone collection gives true.
        /// </summary>
        private bool GetCanSaveACopy()
        {
            if (this.Item == null)
            {
                return false;
            }

            // Do not allow copying an event
            if (this.Item.EntityType is EntityType.Event)
            {
                return false;
            }

            var parentPageModel = this.ParentPageModel;
            if (parentPageModel?.Item == null)
            {
                // The parent is our root, so it has no parent, allow copying
                return true;
            }

            if (parentPageModel.Item.EntityType is EntityType.Event)
            {
                // Do not allow copying items that have parent events directly
                return false;
            }
            else if (parentPageModel.Item.ParentEventGuid.HasValue)
            {
                // Do not allow copy if their parent is somehow part of an event
                return false;
            }

            return true;
        }

        /// <summary>
        /// Looks the item up in favorites by its Guid and sets IsFavoritedByUser from whether it
        /// was found. A failure keeps the current flag and logs only the exception message.
        /// </summary>
        private async Task CheckIfFavoritedAsync()
        {
            try
            {
                var favoritedActivityFeedItem = await this.favoritesService.GetFavoritedItem<ActivityFeedItem>(this.Item.Guid);
                this.Item.IsFavoritedByUser = favoritedActivityFeedItem != null;
            }
            catch (Exception ex)
            {
                this.Log().Warn("Failed to check if item is favorited: " + ex.Message);
            }
        }
    }
}
