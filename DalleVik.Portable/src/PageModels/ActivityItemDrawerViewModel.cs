/*
 * Drives the map drawer that shows one community activity item and the actions a rider can take on
 * it. OnNavigatedTo takes the navigation arguments, which may be wrapped together with a parent
 * entity. It sets the model, the image list, the child item view models and the more-menu command,
 * and subscribes to authentication changes that HandleDone later unsubscribes. The favorite and
 * like commands change the displayed state before calling the server and undo that change if the
 * call throws; the rating command restores the old rating on failure. IsModelReadOnly compares the
 * sharer with the signed-in rider, and ParentModel records whether the drawer was opened from
 * inside another item; together they decide which actions and menu entries appear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Splat;
using Xamarin.Forms;

using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Parameters;
using DalleVik.Portable.Controllers;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Common;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.Share;
using DalleVik.Portable.Services.Events;
using DalleVik.Portable.Services.Favorites;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.Synchronizer2;

using Acr.UserDialogs;
using Xamarin.Essentials;
using Map = Xamarin.Essentials.Map;


namespace DalleVik.Portable.PageModels
{
    /// <summary>
    /// Drawer view model for a single ActivityListItem. The commands below are created on first
    /// access and cached in the fields that follow, so bindings keep getting the same instance;
    /// ShareCommand and NavigateBackCommand build a new instance on each get.
    /// </summary>
    public class ActivityItemDrawerViewModel : TopDrawerViewModel
    {
        readonly IReshareService<Event> eventShareService;
        readonly IFavoritesService favoritesService;
        readonly IEntityTypeProcessorService entityTypeProcessorService;
        readonly IEventService eventService;
        readonly ICommunityService communityService;
        readonly ICommunityServiceClient communityServiceClient;
        readonly ISynchronizer synchronizer;
        readonly IReshareService<ActivityFeedItem> activityItemReshareService;
        readonly IFeedbackService feedbackService;
        readonly IMainMapController mapController;

        /// <summary>
        /// Backing fields for the lazily created commands; each stays null until its property is
        /// first read.
        /// </summary>
        ICommand expandImage;
        ICommand launchNavigationCommand;
        ICommand launchExternalUrlCommand;
        ICommand childItemTappedCommand;
        ICommand ratingChangedCommand;
        ICommand toggleFavoriteCommand;
        ICommand flyByCommand;
        ICommand toggleLikeCommand;

        /// <summary>
        /// Subscription token returned by eventHub.Subscribe in OnNavigatedTo; it is non-null only
        /// while the subscription is active and is cleared in HandleDone.
        /// </summary>
        object authStateChangedMessageToken;

        public ActivityItemDrawerViewModel(
             IVehicleDisplayService vehicleDisplayService,
             IAuthenticationService authenticationService,
             IUserDialogs dialogService,
             IConfigurationService configurationService,
             IExternalShareService shareService,
             IEventHub eventHub,
             ITopDrawerNavigationService topDrawerNavigationService,
             IFeatureService featureService,
             INavigationService navigationService,
             ICommunityServiceClient communityServiceClient,
             ICommunityService communityService,
             ISynchronizer synchronizer,
             IReshareService<Event> eventShareService,
             IFavoritesService favoritesService,
             IEntityTypeProcessorService entityTypeProcessorService,
             IEventService eventService,
             IReshareService<ActivityFeedItem> activityItemReshareService,
             IFeedbackService feedbackService,
             IMainMapController mapController,
             IThreadInvocationHelper threadHelper

        ) : base(vehicleDisplayService,
                authenticationService,
                dialogService,
                configurationService,
                shareService,
                eventHub,
                topDrawerNavigationService,
                featureService,
                navigationService,
                threadHelper)
        {

            this.eventShareService = eventShareService;
            this.favoritesService = favoritesService;
            this.entityTypeProcessorService = entityTypeProcessorService;
            this.eventService = eventService;
            this.communityService = communityService;
            this.communityServiceClient = communityServiceClient;
            this.synchronizer = synchronizer;
            this.activityItemReshareService = activityItemReshareService;
            this.feedbackService = feedbackService;
            this.mapController = mapController;
           
            // Profile is read by IsModelReadOnly and by the more-menu command's can-execute check,
            // so it is requested as soon as the view model is built.
            LoadProfile();
            IsSyncableToVehicle = false;
        }

        /// <summary>
        /// Events require a signed-in rider before they are reshared and are skipped if login is
        /// declined. Any other item is reshared through a new ActivityFeedItem built from the list
        /// item's Guid, with no login check. The analytics tag is sent after either branch, even
        /// when the login prompt was declined.
        /// </summary>
        public override CommandEx ShareCommand =>
            new CommandEx(
                async () =>
                {
                    var eventModel = ActivityListItem.Model as Event;
                    if (eventModel != null)
                    {
                        if (await authenticationService.EnsureLoggedIn(StringResources.GuestLogInToShareEvents))
                            await eventShareService.Reshare(eventModel);
                    }
                    else
                    {
                        ActivityFeedItem activityItem = new ActivityFeedItem(ActivityListItem.Guid);
                        await activityItemReshareService.Reshare(activityItem);
                    }

                    //Tag Event
                    App.Localytics.TagEvent(AnalyticsEventTags.CommunityMapDrawer.TapShare);
                }
            );

        /// <summary>
        /// When the drawer was opened from a parent activity item, the parent's children are
        /// fetched again and the parent is put back on the map before the base back navigation
        /// runs. Fetch failures are swallowed, and only non-network ones are logged, so going back
        /// still happens offline.
        /// </summary>
        public override CommandEx NavigateBackCommand =>
            new CommandEx(
                async () =>
                {
                    var parentActivityListItem = ParentModel as ActivityListItem;
                    if (parentActivityListItem != null)
                    {
                        DialogService.ShowLoading();
                        try
                        {
                            IEnumerable<ModelBase> models = await communityService.GetAllActivityFeedItemChildrenModels(parentActivityListItem.ActivityFeedItem, true);
                            await mapController.ShowActivityFeedItemOnMap(parentActivityListItem.ActivityFeedItem, models);
                        }
                        catch (Exception ex)
                        {
                            if(!ex.IsNetworkException())
                                this.Log().Warn(ex, "Failed to retrieve contents of parent model when navigating back to parent community drawer.");
                        }
                        finally
                        {
                            // Runs in finally so the loading overlay is cleared whether the fetch
                            // succeeds, throws a logged error or throws a network error.
                            DialogService.HideLoading();
                        }
                    }

                    // Reached on every path, including when there is no parent item or the refresh
                    // failed.
                    base.NavigateBackCommand.Execute(null);
                }
            );

        /// <summary>
        /// Toggles the favorite flag on the list item before the server call, so the UI updates at
        /// once. The earlier value is captured first so that any exception in the try block puts it
        /// back.
        /// </summary>
        public ICommand ToggleFavoriteCommand =>
            toggleFavoriteCommand ??
            (toggleFavoriteCommand = new CommandEx(
                async () =>
                {
                    var previousIsFavoritedByUser = ActivityListItem.IsFavoritedByUser;
                    try
                    {
                        // A guest who declines to log in leaves the command here before anything
                        // has changed, so nothing needs restoring.
                        if (!await authenticationService.EnsureLoggedIn(StringResources.GuestLogInToFavoriteEvents))
                            return;

                        ActivityListItem.IsFavoritedByUser = !ActivityListItem.IsFavoritedByUser;

                        // The captured value chooses the call, not the new one. An item that was
                        // favorited is removed by Guid; one that was not is added using its whole
                        // ActivityFeedItem.
                        if (previousIsFavoritedByUser)
                        {
                            await favoritesService.RemoveFavorite(this.ActivityListItem.Guid);
                        }
                        else
                        {
                            await favoritesService.AddFavorite(this.ActivityListItem.ActivityFeedItem);

                            App.Localytics.TagEvent(AnalyticsEventTags.CommunityMapDrawer.TapFavorite);
                        }

                        await feedbackService.TriggerPopup();
                    }
                    catch (Exception ex)
                    {
                        // Restores the value seen before the toggle. For example, if it was false
                        // and the add call throws, the flag goes back to false.
                        ActivityListItem.IsFavoritedByUser = previousIsFavoritedByUser;

                        this.Log().Warn(ex, "Failed to toggle favorite item.");
                    }
                }
            ));
        /// <summary>
        /// Flips IsLikedByUser and moves Likes by one before calling the server. A new like is sent
        /// as LikeType.Like and an unlike as LikeType.Unknown.
        /// </summary>
        public ICommand ToggleLikeCommand =>
            toggleLikeCommand ??
            (toggleLikeCommand = new CommandEx(
                async () =>
                {
                    if (!await authenticationService.EnsureLoggedIn(StringResources.GuestLogInToLikeCommunityItem))
                        return;

                    // A guest who declines to log in returns above before this flip, so the like
                    // state stays unchanged.
                    ActivityListItem.IsLikedByUser = !ActivityListItem.IsLikedByUser;

                    LikeType likeType;
                    if (ActivityListItem.IsLikedByUser)
                    {
                        ActivityListItem.Likes++;
                        likeType = LikeType.Like;

                        App.Localytics.TagEvent(AnalyticsEventTags.CommunityMapDrawer.TapLike);
                    }
                    else
                    {
                        ActivityListItem.Likes--;
                        likeType = LikeType.Unknown;
                    }

                    // If the server call throws, the flag and count are rolled back. For example,
                    // with Likes at 5 and the item not liked, the toggle gives liked with 6; a
                    // failure then sets it back to not liked with 5.
                    try
                    {
                        await communityService.LikeCommunityItem(ActivityListItem, likeType);

                        await feedbackService.TriggerPopup();
                    }
                    catch (Exception ex)
                    {
                        // The flag becomes the opposite of the action that was attempted, which is
                        // exactly its value before the toggle.
                        ActivityListItem.IsLikedByUser = likeType != LikeType.Like;
                        if (likeType == LikeType.Like)
                            ActivityListItem.Likes--;
                        else
                            ActivityListItem.Likes++;

                        // Network failures are rolled back silently; only other errors are logged.
                        if (!ex.IsNetworkException())
                            this.Log().Warn(ex, "Error liking community item.");
                    }
                }
            ));

        /// <summary>
        /// Null whenever Model is not an ActivityListItem, which the guards in RatingIsVisible,
        /// ShowImageSlider, ShowFlyBy and GetCanSaveACopy allow for.
        /// </summary>
        public ActivityListItem ActivityListItem =>
            Model as ActivityListItem;

        /// <summary>
        /// Favoriting and liking are offered only for items the rider does not own and only on a
        /// top-level drawer, meaning one that has no parent entity.
        /// </summary>
        public bool IsFavoritable => IsModelReadOnly() && ParentModel == null;

        public bool IsLikeable => IsModelReadOnly() && ParentModel == null;

        /// <summary>
        /// Hidden when there is no item or the drawer has a parent; otherwise shown for every
        /// entity type except Event.
        /// </summary>
        public bool RatingIsVisible =>
            ActivityListItem == null || ParentModel != null ? false : ActivityListItem.EntityType != EntityType.Event;

        /// <summary>
        /// The parameter is cast directly to RatingChangedCommandArguments. The server is called
        /// only when the rider is signed in and the new rating differs from the old one.
        /// </summary>
        public ICommand RatingChangedCommand =>
            ratingChangedCommand ??
            (ratingChangedCommand = new CommandEx(
                async (parameter) =>
                {
                    if (ActivityListItem != null)
                    {
                        var args = (RatingChangedCommandArguments)parameter;
                        if (await authenticationService.EnsureLoggedIn(StringResources.GuestLogInToRateCommunityItem) && args.OldRating != args.NewRating)
                        {
                            try
                            {
                                var communityContent = await communityService.RateCommunityItem(this.ActivityListItem.Guid, args.NewRating);
                                // Replaces the whole Rating with the server's Ratings, which
                                // leaves it null if the server returns no content.
                                ActivityListItem.Rating = communityContent?.Ratings;
                            }
                            catch
                            {
                                // Any failure shows an alert and then undoes the local change. An
                                // existing Rating gets its MyRating reset to the old value, and a
                                // missing one is replaced by a new empty Rating.
                                await DialogService.AlertAsync(StringResources.ActivityItemDetailsErrorRating, StringResources.AlertTitleError);
                                if (ActivityListItem.Rating != null)
                                {
                                    ActivityListItem.Rating.MyRating = args.OldRating;
                                }
                                else
                                {
                                    ActivityListItem.Rating = new Rating();
                                }
                            }
                        }
                    }
                }
            ));

        public bool IsAuthenticated => authenticationService.IsUserAuthenticated;

        IEnumerable<ImageModel> imageList;
        /// <summary>
        /// ShowImageSlider is computed from this list, so its change notification is raised
        /// together with ImageList's own.
        /// </summary>
        public IEnumerable<ImageModel> ImageList
        {
            get => imageList;
            private set
            {
                if (!Equals(ImageList, value))
                {
                    imageList = value;
                    RaisePropertyChanged(nameof(ShowImageSlider));
                    RaisePropertyChanged(nameof(ImageList));
                }
            }
        }

        /// <summary>
        /// Opens the modal image carousel at the tapped image. The index comes from the image's
        /// position in the list, so tapping the third image gives Index 2, and an image not in the
        /// list gives -1. The carousel title is the underlying model's Name.
        /// </summary>
        public ICommand ExpandImage => 
            expandImage ??
            (expandImage = new CommandEx(
                async (imageSource)  =>
                {
                    if (ActivityListItem.Model != null)
                    {
                        var images = ImageList.ToList();
                        var index = images.IndexOf((ImageModel)imageSource);

                        var arges = new ImageCarouselArguments() {
                            Images = images,
                            Title = ActivityListItem.Model.Name,
                            Index = index,
                            ShowCloseButton = true
                        };
                        await navigationService.NavigateToModal<ImageCarouselPageModel>(arges, true);
                    }
                }
            ));

        /// <summary>
        /// Opens the platform maps app with driving directions to the given coordinates. A
        /// parameter that is not an ILatLon ends in the catch block and is only logged.
        /// </summary>
        public ICommand LaunchNavigationCommand =>
            launchNavigationCommand ??
            (launchNavigationCommand = new CommandEx(
                async (parameter) =>
                {
                    try
                    {
                        var location = parameter as ILatLon;
                        await Xamarin.Essentials.Map.OpenAsync(new Location(location.Latitude, location.Longitude), new MapLaunchOptions { NavigationMode = NavigationMode.Driving });
                    }
                    catch (Exception e)
                    {
                        this.Log().Warn(e, "Failed launching navigation to event.");
                    }
                }
            ));

        /// <summary>
        /// Hands the string parameter to the base NavigateToExternalUri; any exception it throws is
        /// logged rather than raised.
        /// </summary>
        public ICommand LaunchExternalUrlCommand =>
            launchExternalUrlCommand ??
            (launchExternalUrlCommand = new CommandEx(
                async (parameter) =>
                {
                    try
                    {
                        var url = parameter as string;
                        NavigateToExternalUri(url);
                    }
                    catch (Exception e)
                    {
                        this.Log().Warn(e, "Failed navigating to event URL.");
                    }
                }
            ));

        object parentModel;
        /// <summary>
        /// The setter raises notifications for IsFavoritable, IsLikeable and RatingIsVisible
        /// because all three depend on whether a parent exists. It only does so when the value
        /// actually changes.
        /// </summary>
        public object ParentModel
        {
            get => parentModel;
            set
            {
                if (!Equals(parentModel, value))
                {
                    parentModel = value;
                    RaisePropertyChanged(nameof(IsFavoritable));
                    RaisePropertyChanged(nameof(IsLikeable));
                    RaisePropertyChanged(nameof(RatingIsVisible));
                    RaisePropertyChanged(nameof(ParentModel));
                }
            }
        }

        IEnumerable<CollectionItemViewModel> childItemViewModels;
        /// <summary>
        /// Set only by UpdateChildItemViewModels. It is null for non-collections or when nothing
        /// matches, otherwise it holds one entry per matched collection item.
        /// </summary>
        public IEnumerable<CollectionItemViewModel> ChildItemViewModels
        {
            get => childItemViewModels;
            private set
            {
                if (!Equals(ChildItemViewModels, value))
                {
                    childItemViewModels = value;
                    RaisePropertyChanged(nameof(ChildItemViewModels));
                }
            }
        }

        /// <summary>
        /// Opens a child of the current item on the map. Parameters that are not
        /// CollectionItemViewModel are ignored. The child ActivityListItem is built from the tapped
        /// model, with the current item passed as its parent.
        /// </summary>
        public ICommand ChildItemTappedCommand =>
            childItemTappedCommand ??
            (childItemTappedCommand = new CommandEx(
                async (parameter) =>
                {
                    if(!(parameter is CollectionItemViewModel collectionItemVM))
                        return;

                    IEnumerable<ModelBase> childItemContents = null;
                     
                    ModelBase model = collectionItemVM.Model;
                    var childItem = entityTypeProcessorService.CreateChildActivityListItemFromModel(ActivityListItem, model);

                    // if the child is a collection, get the child item's contents. (event > collection > tracked ride)
                    if (childItem.Model is Collection && ActivityListItem.Model is Event eventParentModel)
                    {
                        //show loading while we retrieve the activity item feed item
                        DialogService.ShowLoading();
                        // A collection inside an event has its contents fetched using three Guids:
                        // the current list item's, the event's and the child collection's. No
                        // catch is present, so a failure leaves the command after the overlay is
                        // hidden and the map is not updated.
                        try
                        {
                            //get the child collection's contents
                            childItemContents = await communityService.GetCollectionContent(ActivityListItem.Guid, eventParentModel.Guid, childItem.Model.Guid);
                        }
                        finally
                        {
                            DialogService.HideLoading();
                        }
                    }
                    else
                    {
                        // For any other child, the child's own model is the only content shown on
                        // the map.
                        childItemContents = new List<ModelBase> { childItem.Model };
                    }

                    // The current item's ActivityFeedItem is passed along with the child arguments
                    // so the map controller knows which item the child was opened from.
                    await mapController.ShowActivityFeedItemOnMap(
                        new ActivityItemDrawerViewModelArguments(childItem, childItemContents),
                            true, 
                            this.ActivityListItem.ActivityFeedItem
                    );

                }
            ));

        /// <summary>
        /// The menu appears for items the rider owns, or for another rider's item when an item is
        /// loaded and the user is signed in, since its entries there (save a copy, report) need an
        /// account.
        /// </summary>
        public override bool ShowMoreMenu => !IsModelReadOnly() || (ActivityListItem != null && IsAuthenticated);

        /// <summary>
        /// The parameter is cast directly to string and used as the web view URL, and the page
        /// title is the item's Name.
        /// </summary>
        public ICommand FlyByCommand =>
            flyByCommand ??
            (flyByCommand = new CommandEx(
                async (parameter) =>
                {
                    var url = (string)parameter;

                    App.Localytics.TagEvent(AnalyticsEventTags.CommunityItem.TapAyvriPlayback);

                    var arges = new WebViewArguments()
                    {
                        Title = ActivityListItem.Name,
                        Url = url,
                        ShowBackButton = true
                    };
                    await navigationService.NavigateToModal<WebViewPageModel>(arges, true);
                }
            ));

        /// <summary>
        /// The checks run in order. With no item the slider is hidden. Tracked and planned rides
        /// always show it, even with no images. Otherwise it is shown only when the image list is
        /// non-null and non-empty.
        /// </summary>
        public bool ShowImageSlider
        {
            get
            {
                if(ActivityListItem == null)
                    return false;
                if (ShowFlyBy)
                    return true; 
                if(ImageList == null)
                    return false;

                return ImageList.Any();
            }
        }

        /// <summary>
        /// True only for TrackedRide and PlannedRide entities.
        /// </summary>
        public bool ShowFlyBy
        {
            get
            {
                if (ActivityListItem == null)
                    return false;
                else if (ActivityListItem.EntityType == EntityType.TrackedRide || ActivityListItem.EntityType == EntityType.PlannedRide)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// The argument comes either wrapped in ShowNavigationDrawerArguments, which also carries
        /// the parent entity, or directly as ActivityItemDrawerViewModelArguments. Model must be
        /// set before UpdateChildItemViewModels, because that method reads ActivityListItem.
        /// </summary>
        public override Task OnNavigatedTo(object parameter)
        {
            if (parameter != null)
            {
                ActivityItemDrawerViewModelArguments arges = null;
                if(parameter is ShowNavigationDrawerArguments showNavigationArges)
                {
                    ParentModel = showNavigationArges.ParentEntity;
                    arges = showNavigationArges.Parameter as ActivityItemDrawerViewModelArguments;
                    // Raised again explicitly because the setter stays silent when the same parent
                    // is assigned twice, and bindings still need refreshing for the new item.
                    RaisePropertyChanged(nameof(ParentModel));
                }
                else
                {
                    arges = parameter as ActivityItemDrawerViewModelArguments;
                }

                Model = arges.Item;

                // GetImages is called on the item itself. A null item gives a null list, which
                // ShowImageSlider treats as nothing to show.
                ImageList = arges.Item?.GetImages();
                UpdateChildItemViewModels(arges.Children);
                // The more-menu command is only created when arguments were supplied.
                SetShowMoreMenuCommand();
            }

            // The subscription is made on every call, even without a parameter, so IsAuthenticated
            // bindings refresh after a login or logout.
            authStateChangedMessageToken =
                eventHub.Subscribe<AuthenticationStateChangedMessage>((msg) => RaisePropertyChanged(nameof(IsAuthenticated)));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Unsubscribes the authentication listener and clears the token, so running HandleDone
        /// again does not unsubscribe twice.
        /// </summary>
        protected override Task HandleDone()
        {
            if (authStateChangedMessageToken != null)
            {
                eventHub.Unsubscribe<AuthenticationStateChangedMessage>(authStateChangedMessageToken);
                authStateChangedMessageToken = null;
            }
            return base.HandleDone();
        }

        /// <summary>
        /// Without share info or a loaded profile the item counts as read-only. Otherwise it is
        /// editable only when the sharer is the current rider. For example, sharer RiderId 42 with
        /// profile RiderId 42 gives false.
        /// </summary>
        protected override bool IsModelReadOnly()
        {
            var shareInfo = ActivityListItem?.SharedByRiderInfo;
            if (shareInfo == null || Profile == null)
                return true;

            return shareInfo.RiderId != Profile.RiderId;
        }

        /// <summary>
        /// Events cannot be saved here; every other model type can.
        /// </summary>
        protected override bool IsModelSaveable() => !(ActivityListItem.Model is Event);

        /// <summary>
        /// Sharing is allowed only on a top-level drawer.
        /// </summary>
        protected override bool IsModelShareable() => ParentModel == null;

        /// <summary>
        /// Asks the server to copy the item into the rider's saved items and confirms with the
        /// item's name. An unreachable network gets a connectivity message. Any other error gets a
        /// "try later" message and is logged. The analytics tag is sent after any outcome, but only
        /// once login succeeded.
        /// </summary>
        async Task SaveACopy()
        {
            if (await authenticationService.EnsureLoggedIn(StringResources.GuestLogInToSaveACopy))
            {
                DialogService.ShowLoading();
                try
                {
                    await communityServiceClient.PostCopySavedCommunityItem(ActivityListItem.Guid.ToString(), null);
                    DialogService.Alert(
                        string.Format(StringResources.SaveToCopySuccessMsg, ActivityListItem.Name),
                        StringResources.SaveToCopySuccess,
                        StringResources.OkButtonText
                    );
                    await feedbackService.TriggerPopup();
                }
                catch (NetworkUnreachableException)
                {
                    await DialogService.AlertAsync(StringResources.TryAgainWithBetterConnectivity, StringResources.UnableToSaveACopy);
                }
                catch (Exception e)
                {
                    await DialogService.AlertAsync(StringResources.TryAgainLater, StringResources.UnableToSaveACopy);
                    this.Log().Error(e, "Unable to save a copy of a community post");
                }
                finally
                {
                    // Clears the overlay whatever the outcome of the copy request.
                    DialogService.HideLoading();
                }

                App.Localytics.TagEvent(AnalyticsEventTags.CommunityMapDrawer.TapSaveACopy);
            }
        }

        /// <summary>
        /// Closes the drawer first and then opens the editor as a modal. Events go to the event
        /// editor with a Clone of the Event and isEditing true. Everything else goes to the
        /// community preview page with the list item.
        /// </summary>
        async Task Edit()
        {
            // close drawer
            await CloseDrawerCommand.ExecuteAsync(null);

            if (ActivityListItem.EntityType == EntityType.Event)
            {
                var communityEventNotPartOfADayPlan = new CreateEventArguments(((Event)ActivityListItem.Model).Clone(), isEditing: true);

                //move to create event page
                await navigationService.NavigateToModal<CreateEventInfoPageModel>(communityEventNotPartOfADayPlan, true);
            }
            else
            {
                // navigate to preview page
                await navigationService.NavigateToModal<CommunityPreviewPostPageModel>(
                    new CommunityPreviewPostPageModelArguments(ActivityListItem, true), true);
            }
        }

        /// <summary>
        /// Shows a confirmation; cancelling does nothing. On confirm the post is deleted on the
        /// server. DeletePostMessage is published only after a successful delete, so listeners drop
        /// the item only when it is really gone. The drawer closes whether or not the delete
        /// worked.
        /// </summary>
        void DeletePost()
        {
            ConfirmAction(StringResources.OkButtonText, StringResources.CancelString, StringResources.ConfirmPostDeletionTitle, StringResources.ConfirmPostDeletionMsg,
                async () =>
                {
                    try
                    {
                        await communityService.DeleteCommunityPost(ActivityListItem.Guid.ToString());
                        eventHub.Publish(new DeletePostMessage(ActivityListItem.ActivityFeedItem));
                    }
                    catch (NetworkUnreachableException)
                    {
                        await DialogService.AlertAsync(StringResources.TryAgainWithBetterConnectivity, StringResources.UnableToDeleteCommunityPost, StringResources.OkButtonText);
                    }
                    catch (Exception e)
                    {
                        await DialogService.AlertAsync(StringResources.TryAgainLater, StringResources.UnableToDeleteCommunityPost, StringResources.OkButtonText);
                        this.Log().Error(e, "Unable to delete community post");
                    }

                    // Close the Drawer
                    await CloseDrawerCommand.ExecuteAsync(null);
                },
                () =>
                {
                    return Task.CompletedTask;
                }
            );
        }

        /// <summary>
        /// Deletes the event and then its community post. DeletePostMessage is published only when
        /// both calls succeed. An InvalidOperationException shows nothing, network failures get a
        /// connectivity alert, and other errors get an alert and a log entry.
        /// </summary>
        void DeleteEvent()
        {
            ConfirmAction(StringResources.OkButtonText, StringResources.CancelString, StringResources.CancelEventConfirmationTitle, StringResources.CancelEventConfirmationMessage,
                async () =>
                {
                    // Captured before the try so the synchronization step below still has the
                    // event's Guid when deletion throws.
                    Event eventToDelete = (Event)ActivityListItem.Model;
                    try
                    {
                        await eventService.DeleteEvent(eventToDelete);
                        await communityService.DeleteCommunityPost(ActivityListItem.Guid.ToString());
                        eventHub.Publish(new DeletePostMessage(ActivityListItem.ActivityFeedItem));
                    }
                    catch (InvalidOperationException)
                    {
                        // Don't show any error message because the API / Data Office will return a message to the user (server authoritative)
                    }
                    catch (NetworkUnreachableException)
                    {
                        await DialogService.AlertAsync(StringResources.TryAgainWithBetterConnectivity, StringResources.UnableToDeleteCommunityPost, StringResources.OkButtonText);
                    }
                    catch (Exception e)
                    {
                        await DialogService.AlertAsync(StringResources.TryAgainLater, StringResources.UnableToDeleteCommunityPost, StringResources.OkButtonText);
                        this.Log().Error(e, "Unable to delete community post");
                    }

                    // Attempt to synchronize the day plan with the vehicle
                    try
                    {
                        // Runs after every deletion outcome, with SyncType.CVC for this event's
                        // Guid. A sync failure is only logged, so the drawer still closes.
                        await synchronizer.Synchronize<Event>(eventToDelete.Guid, syncType:SyncType.CVC);
                    }
                    catch (Exception e)
                    {
                        this.Log().Error(e, "Unable to synchronize event");
                    }

                    // Close the Drawer
                    await CloseDrawerCommand.ExecuteAsync(null);
                },
                () =>
                {
                    return Task.CompletedTask;
                }
            );
        }

        /// <summary>
        /// Sends ReportPostOrUndo for the item and then publishes DeletePostMessage so listeners
        /// remove it. Network failures and other errors get different alerts, and only other errors
        /// are logged.
        /// </summary>
        async Task ReportPost()
        {
            if (await authenticationService.EnsureLoggedIn(StringResources.GuestLogInToReportAbuse))
            {
                PostReportedResult postReportedResult = null;
                try
                {
                    postReportedResult = await communityService.ReportPostOrUndo(ActivityListItem.Guid);
                    eventHub.Publish(new DeletePostMessage(ActivityListItem.ActivityFeedItem));
                }
                catch (Exception e)
                {
                    if (e.IsNetworkException())
                    {
                        await DialogService.AlertAsync(StringResources.TryAgainWithBetterConnectivity, StringResources.UnableToReportPost);
                    }
                    else
                    {
                        this.Log().Warn(e, "Failed to report post.");
                        await DialogService.AlertAsync(StringResources.TryAgainLater, StringResources.UnableToReportPost);
                    }
                }

                // The drawer closes only when a result came back; after a failure it stays open.
                // Execute is used here, so the close is not awaited.
                if (postReportedResult != null)
                {
                    CloseDrawerCommand.Execute(null);
                }
            }
        }

        /// <summary>
        /// The action sheet is built at tap time, so it reflects ownership and parent state at that
        /// moment. Read-only items get an optional save-a-copy entry, then report and cancel. Owned
        /// items get edit, then either cancel-event or delete post, then cancel. The command can
        /// run only once Profile is loaded.
        /// </summary>
        void SetShowMoreMenuCommand() =>
            ShowMoreMenuCommand = new CommandEx(
                () =>
                {
                    TagMapDrawerEvent(AnalyticsEventTags.MapPage.TapMapDrawerOptions);

                    var actionSheetConfig = new ActionSheetConfig();

                    if (IsModelReadOnly())
                    {
                        if(GetCanSaveACopy())
                        {
                            actionSheetConfig.Add(StringResources.ActionSheetSaveACopy,
                                async () =>
                                {
                                    AnalyticsTagMoreMenuItemChosen("save a copy");

                                    await SaveACopy();
                                }
                            );
                        }
                        actionSheetConfig.Add(StringResources.ActionSheetReportPost,
                            async () =>
                            {
                                AnalyticsTagMoreMenuItemChosen("report post");

                                await ReportPost();
                            }
                        );
                        actionSheetConfig.Add(StringResources.ActionSheetCancel,
                            () =>
                            {
                            }
                        );
                    }
                    else
                    {
                        // Events use the event editor's title as the edit label; all other types
                        // use the generic edit text.
                        string editString = ActivityListItem.EntityType == EntityType.Event ?
                            StringResources.CreateEventPageTitleEditMode :
                            StringResources.EditText;
                        actionSheetConfig.Add(editString, 
                            async () =>
                            {
                                AnalyticsTagMoreMenuItemChosen("edit post");
                                await Edit();
                            }
                        );

                        //configure delete menu option based upon ActivityListItem.EntityType
                        //Deleting Community Item Models (eg Category, Media, Article, Event, M2M, 9C)
                        //Deleting User Activity Models (eg TrackedRides, PlannedRides, AyvriVideos)

                        //If our model is an Event, then our cta is cancel event
                        if(ActivityListItem.Model is Event)
                            actionSheetConfig.Add(StringResources.CancelEvent, () =>
                            {
                                AnalyticsTagMoreMenuItemChosen("delete post");
                                DeleteEvent();
                            });
                        else
                            actionSheetConfig.Add(StringResources.ActionSheetDeletePost, () =>
                            {
                                AnalyticsTagMoreMenuItemChosen("delete post");
                                DeletePost();
                            });

                        actionSheetConfig.Add(StringResources.ActionSheetCancel, () =>
                            {
                            }
                        );
                    }

                    DialogService.ActionSheet(actionSheetConfig);
                },
                () => Profile != null
        );

        /// <summary>
        /// Only Collection models have children. A missing or empty model list, or a collection
        /// with no items, clears ChildItemViewModels.
        /// </summary>
        void UpdateChildItemViewModels(IEnumerable<ModelBase> models)
        {
            //Need to check here if this ActivityItem is a "Collection"
            var collection = ActivityListItem.Model as Collection;
            if (collection != null)
            {
                if (models == null || !models.Any() || collection.Items == null || !collection.Items.Any())
                {
                    ChildItemViewModels = null;
                    return;
                }

                //Set this ActivityItems ChildItemViewModels so they can be displayed
                var childItemViewModels = new List<CollectionItemViewModel>();
                // Walks the collection's items in their own order and keeps only those with a
                // matching model. For example, items A, B and C with models for A and C give two
                // view models, A then C.
                foreach (var item in collection.Items)
                {
                    //Searching for the corresponding item from our model list using the item.Id
                    var model = models.FirstOrDefault(m => m.GuidKey == item.Id.ToString());
                    if (model != null)
                    {
                        var childItemViewModel = new CollectionItemViewModel(item, model, this.Share);
                        childItemViewModels.Add(childItemViewModel);
                    }
                }

                ChildItemViewModels = childItemViewModels;
            }
            else
            {
                ChildItemViewModels = null;
            }

        }

        /// <summary>
        /// Events can never be copied. A non-event item with no parent activity item can always be
        /// copied. A non-event item inside a parent is refused when that parent is an event or
        /// itself belongs to an event through ParentEventGuid. For example, a tracked ride inside a
        /// collection that has a ParentEventGuid returns false.
        /// </summary>
        bool GetCanSaveACopy()
        {
            if(ActivityListItem == null)
                return false;

            if (ActivityListItem.EntityType != EntityType.Event)
            {
                var activityList = ParentModel as ActivityListItem;
                if (activityList == null)
                    return true;

                if(activityList.EntityType == EntityType.Event)
                    return false;

                if (activityList.ParentEventGuid != null)
                    return false;

                return true;
            }
            return false;
        }
    }
}
