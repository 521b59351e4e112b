/*
 * Shows the signed-in user's favorites. GetFavorites fetches them from the favorites service,
 * wraps each one in a FavoritedItem and replaces the Favorites collection, while IsListEmpty,
 * ErrorMessage and ShowWaitingSpinner drive the empty, error and loading states. Authentication
 * and network messages from the event hub update IsUserAuthenticated and HasConnectivity, and a
 * change of authentication reloads or clears the list. Taps are routed by what the FavoritedItem
 * holds: feed items open a details page, events open a modal, and other models are selected on the
 * main map. Removing an event favorite calls the service and then forces a fresh load.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Controllers;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.Events;
using DalleVik.Portable.Services.Favorites;
using Splat;

namespace DalleVik.Portable.PageModels
{
    public class FavoritesPageModel : LazyLoadPageModelBase, IEnableLogger
    {
        private readonly IFavoritesService favoritesService;
        private readonly IReshareService<Event> eventShareService;
        private readonly IEventHub eventHub;
        private readonly INavigationService navigationService;
        private readonly IMainMapController mapController;

        // Top level properties and commands
        private CommandEx itemTappedCommand;
        private ObservableCollection<FavoritedItem> favorites = new ObservableCollection<FavoritedItem>();
        private bool showWaitingSpinner;
        private string errorMessage;
        private bool isUserAuthenticated;
        /// <summary>
        /// Starts true, so until a NetworkChangedMessage arrives, a null result from the service
        /// empties the list instead of keeping the old one.
        /// </summary>
        private bool hasConnectivity = true;

        /// <summary>
        /// IsUserAuthenticated is seeded from the service before subscribing, so it is correct
        /// before the first message arrives. In the authentication handler the property is set
        /// before the reload starts because GetFavorites reads it; the reload runs without being
        /// awaited.
        /// </summary>
        public FavoritesPageModel(IAuthenticationService authService, IEventHub eventHub,
                                 IReshareService<Event> eventShareService, IFavoritesService favoritesService,
                                 INavigationService navigationService, IMainMapController mapController)
        {
            this.eventHub = eventHub;
            this.eventShareService = eventShareService;
            this.favoritesService = favoritesService;
            this.navigationService = navigationService;
            this.mapController = mapController;

            IsUserAuthenticated = authService.IsUserAuthenticated;

            this.eventHub.Subscribe<AuthenticationStateChangedMessage>(msg =>
                {
                    IsUserAuthenticated = msg.NewAuthenticationState == AuthenticationState.Authenticated;
                    HandleAuthenticationChanged().Forget();
                });

            this.eventHub.Subscribe<NetworkChangedMessage>(msg => HasConnectivity = msg.NewAccess.CanMakeNetworkCall());
        }

        /// <summary>
        /// Replacing the collection notifies IsListEmpty, which is computed from the contents.
        /// Adding to the collection afterwards does not notify it, so callers that fill a new
        /// collection raise IsListEmpty again.
        /// </summary>
        public ObservableCollection<FavoritedItem> Favorites
        {
            get => favorites;
            set
            {
                if (Equals(Favorites, value))
                {
                    return;
                }

                favorites = value;
                // Used for triggering the "List is empty" message
                RaisePropertyChanged("IsListEmpty");
                RaisePropertyChanged();
            }
        }

        public bool ShowWaitingSpinner
        {
            get => showWaitingSpinner;
            set => SetProperty(ref showWaitingSpinner, value);
        }

        public string ErrorMessage
        {
            get => errorMessage;
            set => SetProperty(ref errorMessage, value);
        }

        public bool IsListEmpty => !Favorites.Any();

        /// <summary>
        /// Also raises EmptyStateOrGuestModeMessage because that text is derived from this flag.
        /// Assigning the current value raises nothing.
        /// </summary>
        public bool IsUserAuthenticated
        {
            get => isUserAuthenticated;
            private set
            {
                if (isUserAuthenticated == value)
                {
                    return;
                }

                isUserAuthenticated = value;
                RaisePropertyChanged("EmptyStateOrGuestModeMessage");
                RaisePropertyChanged();
            }
        }

        public bool HasConnectivity
        {
            get => hasConnectivity;
            set => SetProperty(ref hasConnectivity, value);
        }

        public string EmptyStateOrGuestModeMessage => IsUserAuthenticated ? StringResources.FavoriteEventsEmptyStateMessage : StringResources.FavoriteEventsGuestModeMessage;

        /// <summary>
        /// Cached on first read, unlike the commands below it, which are rebuilt on every read. The
        /// feed-item branch is checked first, so a favorite built from a feed item always opens the
        /// details page even when it also holds a model. Any failure is logged as a warning and
        /// swallowed, and a parameter that is not a FavoritedItem does nothing.
        /// </summary>
        public CommandEx ItemTappedCommand => itemTappedCommand ?? (itemTappedCommand = new CommandEx(async e =>
        {
            try
            {
                if (e is FavoritedItem favoritedItem)
                {
                    if (favoritedItem.ActivityFeedItem != null)
                    {
                        var feedItemContent = await favoritesService.GetFavoritedItem<ActivityFeedItem>(favoritedItem.ActivityFeedItem.Guid);
                        await navigationService.NavigateTo<ActivityItemDetailsPageModel>(new ActivityItemDetailsPageModelArguments(new ActivityListItem(favoritedItem.ActivityFeedItem)));
                    }
                    else if (favoritedItem.TModelBase is Event eventItem)
                    {
                        await this.NavigateToModal<SingleEventViewPageModel>(new FavoriteableItem<Event>(eventItem) { IsFavoriteable = true, IsFavorited = true }, true);
                    }
                    else if (favoritedItem.TModelBase != null)
                    {
                        // Should always default to this case - Collections, Geofences, NFG, PlannedRides,
                        // Tracked Rides, Waypoints

                        await mapController.SelectOnMap(favoritedItem.TModelBase);
                    }
                }
            }
            catch (Exception ex)
            {
                // Should only occur if the user somehow favorites something that we cant handle (this version of the app)
                this.Log().Warn($"Failed to get favorited item: {ex.Message}");
            }
        }));

        /// <summary>
        /// Only tags the community tab navigation with its tab name; nothing is loaded here.
        /// </summary>
        public CommandEx PageOnAppearing => new CommandEx(() =>
        {
            App.Localytics.TagEvent(AnalyticsEventTags.CommunityNav.NavigateCommunityTab,
                new System.Collections.Generic.Dictionary<string, string>
                {
                    { "tab name", "Saved" }
                });
        });

        /// <summary>
        /// A parameter that is not a FavoriteableItem&lt;Event&gt; leaves theEvent null, and that
        /// null is still passed to Reshare.
        /// </summary>
        public CommandEx ShareCommand => new CommandEx(async arg =>
        {
            var reshareableItem = arg as FavoriteableItem<Event>;
            var theEvent = reshareableItem?.TModelBase;
            await eventShareService.Reshare(theEvent);
        });

        public CommandEx RefreshListCommand => new CommandEx(async () =>
        {
            // Forcefully refresh the list since we're suppose to be retrieving the latest
            await GetFavorites(true);
        });

        /// <summary>
        /// The first load passes forceRefresh as false; only RefreshListCommand and a completed
        /// removal pass true.
        /// </summary>
        protected override async Task<bool> OnInitializeAsync()
        {
            await GetFavorites(false);
            return true;
        }

        /// <summary>
        /// Signed-out users get no fetch: only the error text is cleared, and the spinner ends up
        /// false. NetworkUnreachableException shows an offline message that depends on whether
        /// items are already shown, and any other exception shows a generic error. When the fetch
        /// call itself throws, Favorites is not replaced.
        /// </summary>
        private async Task GetFavorites(bool forceRefresh)
        {
            // Clear error message and UI on pull to refresh
            ErrorMessage = string.Empty;

            try
            {
                if (IsUserAuthenticated)
                {
                    ShowWaitingSpinner = true;

                    // Get favorites
                    var favoriteResult = await favoritesService.GetAllFavorites(forceRefresh);

                    // When null while online, the list is emptied; offline the client answers
                    // null too, and the previous list stays in place.
                    if (favoriteResult != null)  // Will be null if user is authenticated, but hasn't favorited any items
                    {
                        Favorites = new ObservableCollection<FavoritedItem>();
                        foreach (var item in favoriteResult)
                        {
                            if (item is ActivityFeedItem feedItem)
                            {
                                Favorites.Add(new FavoritedItem(feedItem));
                            }
                            else
                            {
                                Favorites.Add(new FavoritedItem(item));
                            }
                        }

                        // Needed because the Favorites setter raised IsListEmpty while the new
                        // collection was still empty.
                        RaisePropertyChanged("IsListEmpty");
                    }
                    else if (HasConnectivity)
                    {
                        Favorites = new ObservableCollection<FavoritedItem>();
                    }
                }
            }
            catch (NetworkUnreachableException)
            {
                SetOfflineErrorMessage();
            }
            catch (Exception)
            {
                ErrorMessage = StringResources.EventErrorMessageUnknownError;
            }
            finally
            {
                ShowWaitingSpinner = false;
            }
        }

        /// <summary>
        /// Items already on screen mean only newer data is missing, so
        /// EventOfflineErrorMessageNewEvents is used; an empty list gets
        /// EventOfflineErrorMessageLoadEvents instead.
        /// </summary>
        private void SetOfflineErrorMessage()
        {
            if (Favorites.Any())
            {
                ErrorMessage = StringResources.EventOfflineErrorMessageNewEvents;
            }
            else
            {
                ErrorMessage = StringResources.EventOfflineErrorMessageLoadEvents;
            }
        }

        /// <summary>
        /// Signing in reloads without forcing a refresh. Signing out clears the existing collection
        /// in place and notifies IsListEmpty, because Clear does not raise it. Both notifications
        /// at the end fire even when the IsUserAuthenticated setter had nothing to raise.
        /// </summary>
        private async Task HandleAuthenticationChanged()
        {
            // So that we don't unnecessarily attempt to remove a favorite when the user isn't authenticated
            // We won't receive favorites only for this user when hitting the GetFavoritesPage endpoint unless
            // the user is authenticated

            if (IsUserAuthenticated)
            {
                await GetFavorites(false);
            }
            else
            {
                Favorites.Clear();
                RaisePropertyChanged("IsListEmpty");
            }

            // The tab content is updating based on authentication status so this should always be called

            RaisePropertyChanged("IsUserAuthenticated");
            RaisePropertyChanged("EmptyStateOrGuestModeMessage");
        }

        public CommandEx AddFavoriteCommand => new CommandEx(async evt =>
        {
            await Task.Delay(0);
        });


        /// <summary>
        /// Only removes favorites. The analytics event is tagged after RemoveFavorite returns,
        /// including when it returned early or caught an error.
        /// </summary>
        public CommandEx ToggleFavoriteCommand => new CommandEx(async evt =>
        {
            await RemoveFavorite(evt as FavoriteableItem<Event>);
            App.Localytics.TagEvent(AnalyticsEventTags.CommunityList.RemoveFavorite);
        });

        /// <summary>
        /// Does nothing for a null item, an item without a model, or a signed-out user. After a
        /// successful removal the list is reloaded with forceRefresh true. That reload turns the
        /// spinner off in its own finally block and this method's finally does so again, so the
        /// spinner is false on every path.
        /// </summary>
        private async Task RemoveFavorite(FavoriteableItem<Event> evt)
        {
            try
            {
                // Coming from an Event summary item, check whether user is authenticated or not
                // If user is not authenticated, we don't need to do anything, and just refresh the Favorite's list
                // Items previously Favorited should still appear
                if (evt?.TModelBase == null || !IsUserAuthenticated)
                {
                    return;
                }

                ShowWaitingSpinner = true;

                await favoritesService.RemoveFavorite(evt.TModelBase.Guid);

                // Since we performed an operation, we can refresh events without an explicit refresh
                await GetFavorites(true);
            }
            catch (NetworkUnreachableException)
            {
                SetOfflineErrorMessage();
            }
            catch (Exception)
            {
                ErrorMessage = StringResources.EventErrorMessageUnknownError;
            }
            finally
            {
                ShowWaitingSpinner = false;
            }
        }
    }

    /// <summary>
    /// Holds either a feed item together with the model taken from its content, or a model alone.
    /// ActivityFeedItem stays null in the second case, and that is what ItemTappedCommand checks
    /// first.
    /// </summary>
    public class FavoritedItem
    {
        public FavoritedItem(ActivityFeedItem activityFeedItem)
        {
            ActivityFeedItem = activityFeedItem;
            TModelBase = GetModelFromFeedItem(activityFeedItem);
        }

        public FavoritedItem(ModelBase model)
        {
            TModelBase = model;
        }

        public ModelBase TModelBase { get; private set; }
        public ActivityFeedItem ActivityFeedItem { get; private set; }

        /// <summary>
        /// Checks the content slots in a fixed order and returns the first non-null one:
        /// Collection, Event, Geofence, PlannedRide, TrackedRide, Waypoint. Example: content with
        /// both an Event and a Waypoint yields the Event, and content with none of them yields
        /// null.
        /// </summary>
        private static ModelBase GetModelFromFeedItem(ActivityFeedItem feedItem)
        {
            ModelBase returnVal = null;

            if (feedItem.Content.Collection != null)
            {
                returnVal = feedItem.Content.Collection;
            }
            else if (feedItem.Content.Event != null)
            {
                returnVal = feedItem.Content.Event;
            }
            else if (feedItem.Content.Geofence != null)
            {
                returnVal = feedItem.Content.Geofence;
            }
            else if (feedItem.Content.PlannedRide != null)
            {
                returnVal = feedItem.Content.PlannedRide;
            }
            else if (feedItem.Content.TrackedRide != null)
            {
                returnVal = feedItem.Content.TrackedRide;
            }
            else if (feedItem.Content.Waypoint != null)
            {
                returnVal = feedItem.Content.Waypoint;
            }
            return returnVal;
        }
    }
}
