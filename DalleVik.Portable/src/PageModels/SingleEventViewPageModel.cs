/*
 * Backs a modal page that shows one event with its header fields, images and linked content items,
 * and offers favorite, share, edit and map actions. OnNavigatedTo takes a FavoriteableItem<Event>,
 * and LoadEvent sets Event and then builds EventContent from the event service or, when the item
 * carries a ShareId, from external share content. Event-hub subscriptions for authentication
 * changes and repository updates keep the profile and the displayed event current. They are made
 * in the constructor and on appearing, and dropped on disappearing, when navigating away and on
 * finalization. Comparing the profile's RiderId with the event's decides edit rights and whether
 * favoriting is offered.
 */
using Acr.UserDialogs;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Controllers;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.Events;
using DalleVik.Portable.Services.Favorites;
using DalleVik.Portable.Services.Share;
using Splat;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace DalleVik.Portable.PageModels
{
    public class SingleEventViewPageModel : PageModelBase, IEnableLogger
    {
        private readonly IEventHub eventHub;
        private readonly IEventService eventService;
        private readonly IFavoritesService favoritesService;
        private readonly IReshareService<Event> eventShareService;
        private readonly IUserDialogs userDialogs;
        private readonly IAuthenticationService authService;
        private readonly IEntityTypeProcessorService entityTypeProcessorService;
        private readonly IExternalShareService shareService;
        private readonly IMainMapController mapController;
        private readonly IThreadInvocationHelper threadHelper;

        private CommandEx urlTappedCommand;
        private CommandEx favoriteTappedCommand;
        private CommandEx shareTappedCommand;
        private CommandEx showOnMapTappedCommand;
        private CommandEx imageTappedCommand;
        private CommandEx eventContentItemTappedCommand;
        private CommandEx editCommand;
        private CommandEx cancelCommand;
        private CommandEx pageOnAppearing;
        private CommandEx pageOnDisappearing;
        /// <summary>
        /// Stays null until CheckProfileInfo or an authentication message fills it; while null,
        /// ShowEditButton is false and CanFavoriteEvent is never recomputed.
        /// </summary>
        private UserProfileDetail profile;
        /// <summary>
        /// Non-null exactly while the matching subscription is active; UnsubscribeFromMessages
        /// needs them to drop it.
        /// </summary>
        private object authStateChangedMessageToken;
        private object eventRepoUpdatedMessageToken;
        private FavoriteableItem<Event> eventModel;
        private bool canFavoriteEvent;
        private ObservableCollection<CollectionItemViewModel> eventContent;

        /// <summary>
        /// Raised with the current ShowEditButton value each time a change to that property is
        /// raised, through the PropertyChanged handler wired in the constructor.
        /// </summary>
        public event EventHandler<bool> ShowEditChanged;

        public SingleEventViewPageModel(
            IEventHub eventHub,
            IEventService eventService,
            IFavoritesService favoritesService,
            IReshareService<Event> eventShareService,
            IUserDialogs userDialogs,
            IAuthenticationService authService,
            IEntityTypeProcessorService entityTypeProcessorService,
            IExternalShareService shareService,
            IMainMapController mapController,
            IThreadInvocationHelper threadHelper)
        {
            this.eventHub = eventHub;
            this.eventService = eventService;
            this.favoritesService = favoritesService;
            this.eventShareService = eventShareService;
            this.userDialogs = userDialogs;
            this.authService = authService;
            this.entityTypeProcessorService = entityTypeProcessorService;
            this.shareService = shareService;
            this.mapController = mapController;
            this.threadHelper = threadHelper;

            SubscribeToMessages();
            // Hooking its own PropertyChanged turns every ShowEditButton notification into a
            // ShowEditChanged call.
            PropertyChanged += SingleEventViewPageModel_PropertyChanged;
        }

        ~SingleEventViewPageModel()
        {
            // Drops the hub subscriptions if the page model is collected while still subscribed.
            UnsubscribeFromMessages();
        }

        public FavoriteableItem<Event> Event
        {
            get => eventModel;
            protected set
            {
                if (Equals(Event, value))
                {
                    return;
                }

                eventModel = value;
                // These properties are all computed from Event, so their bindings are told to
                // re-read whenever it changes.
                RaisePropertyChanged(nameof(EventLastModifiedDate));
                RaisePropertyChanged(nameof(EventImages));
                RaisePropertyChanged(nameof(ShowImageScrollView));
                RaisePropertyChanged(nameof(ShowEditButton));
                RaisePropertyChanged(nameof(EventContentItemTappedCommand));
                RaisePropertyChanged(nameof(Event));
            }
        }

        public string EventLastModifiedDate
        {
            get
            {
                if (Event?.TModelBase == null)
                {
                    return null;
                }

                // Falls back to StartDate when LastModifiedDate is null, and either way the date
                // is prefixed with the UpdatedText resource.
                return $"{StringResources.UpdatedText} {Event.TModelBase.LastModifiedDate?.ToPartialFullDateShortTime() ?? Event.TModelBase.StartDate.ToPartialFullDateShortTime()}";
            }
        }

        public ObservableCollection<ImageModel> EventImages
        {
            get
            {
                if (Event?.TModelBase?.Images != null)
                {
                    // Builds a new collection on every read, so bindings get a fresh copy of the
                    // model's list.
                    return new ObservableCollection<ImageModel>(Event.TModelBase.Images);
                }

                return null;
            }
        }

        public bool ShowImageScrollView
        {
            get
            {
                if (Event?.TModelBase?.Images == null)
                {
                    return false;
                }

                return Event.TModelBase.Images.Any();
            }
        }

        public bool ShowEditButton
        {
            get
            {
                if (Event?.TModelBase == null || profile == null)
                {
                    return false;
                }

                // Only the event's own rider may edit it; with no profile loaded the button stays
                // hidden.
                return Event.TModelBase.RiderId == profile.RiderId;
            }
        }

        public bool CanFavoriteEvent
        {
            get => canFavoriteEvent;
            private set
            {
                if (canFavoriteEvent == value)
                {
                    return;
                }

                canFavoriteEvent = value;
                RaisePropertyChanged(nameof(CanFavoriteEvent));
            }
        }

        public CommandEx UrlTappedCommand => urlTappedCommand ?? (urlTappedCommand = new CommandEx(async () =>
        {
            if (Event?.TModelBase != null && !string.IsNullOrWhiteSpace(Event.TModelBase.URL))
            {
                string navigateToUri = Event.TModelBase.URL;

                if (!navigateToUri.StartsWith("http", StringComparison.InvariantCulture))
                {
                    navigateToUri = $"http://{navigateToUri}";
                }

                await NavigateToExternalUri(navigateToUri);
            }
        }));

        public CommandEx FavoriteTappedCommand => favoriteTappedCommand ?? (favoriteTappedCommand = new CommandEx(async () =>
        {
            // Guests are asked to log in first; if they don't, nothing changes.
            var loggedIn = await authService.EnsureLoggedIn(StringResources.GuestLogInToFavoriteEvents);
            if (!loggedIn)
            {
                return;
            }

            if (Event == null || Event.TModelBase == null)
            {
                return;
            }

            try
            {
                if (Event.IsFavorited)
                {
                    await favoritesService.RemoveFavorite(Event.TModelBase.Guid);
                }
                else
                {
                    await favoritesService.AddFavorite(Event.TModelBase);
                }

                // The flag flips only after the service call returns; if it throws, the catch logs
                // and the flag keeps its old value.
                Event.IsFavorited = !Event.IsFavorited;
            }
            catch (Exception e)
            {
                this.Log().Warn("Failed to udpate favorited item: " + e.Message);
            }
        }));

        public CommandEx CancelCommand => cancelCommand ?? (cancelCommand = new CommandEx(() =>
        {
            return PopModal(true);
        }));

        public CommandEx ShareTappedCommand => shareTappedCommand ?? (shareTappedCommand = new CommandEx(async () =>
        {
            var loggedIn = await authService.EnsureLoggedIn(StringResources.GuestLogInToShareEvents);
            if (loggedIn)
            {
                await eventShareService.Reshare(Event?.TModelBase);
            }
        }));

        public CommandEx EditCommand => editCommand ?? (editCommand = new CommandEx(async () =>
        {
            // Only the owner can open the editor.
            if (Event?.TModelBase?.RiderId != profile.RiderId)
            {
                return;
            }

            // The editor gets Clone() of the model rather than the displayed instance, with
            // isEditing set.
            var args = new CreateEventArguments(Event?.TModelBase.Clone(), isEditing: true);
            await NavigateToModal<CreateEventInfoPageModel>(args, requireNavigation: true);
        }));

        public CommandEx ShowOnMapTappedCommand => showOnMapTappedCommand ?? (showOnMapTappedCommand = new CommandEx(async () =>
        {
            // Hands the map the event plus all of its content models, then closes this modal.
            await mapController.SelectOnMap(Event.TModelBase, EventContent?.Select(i => i.Model).ToList());
            await PopModal(true);
        }));

        public CommandEx ImageTappedCommand => imageTappedCommand ?? (imageTappedCommand = new CommandEx(async obj =>
        {
            var tappedImage = obj as ImageModel;
            if (tappedImage == null)
            {
                return;
            }

            var images = Event.TModelBase.Images.ToList();
            // FindIndex gives -1 when no image matches the tapped Guid, and that value is passed
            // to the carousel as is.
            var index = images.FindIndex(0, model => model.Guid == tappedImage.Guid);
            await NavigateToModal<ImageCarouselPageModel>(new ImageCarouselArguments
            {
                Images = images,
                Title = Event.TModelBase.Name,
                Index = index,
                DeleteAction = null,
                ShowCloseButton = true
            }, true);
        }));

        public ObservableCollection<CollectionItemViewModel> EventContent
        {
            get => eventContent;
            private set
            {
                if (Equals(EventContent, value))
                {
                    return;
                }

                eventContent = value;
                // HasContent depends on EventContent, so it is raised alongside it.
                RaisePropertyChanged(nameof(HasContent));
                RaisePropertyChanged(nameof(EventContent));
            }
        }

        public bool HasContent => EventContent != null && EventContent.Any();

        public CommandEx EventContentItemTappedCommand => eventContentItemTappedCommand ?? (eventContentItemTappedCommand = new CommandEx(item =>
        {
            if (item is CollectionItemViewModel collectionItem)
            {
                // Only ModelBase models trigger the map messages; the later
                // (IShareableModel)(object) cast compiles for any ModelBase but throws at run time
                // for one that doesn't implement that interface.
                if (collectionItem.Model is ModelBase model)
                {
                    // First, publish message to navigate to map
                    eventHub.Publish(new NavigateToTabMessage(TabType.Map));

                    // Also, show the tapped item's drawer on the map
                    if (collectionItem.CollectionItem != null)
                    {
                        // The drawer type comes from the collection item's entity type, and the
                        // drawer args carry both the tapped model and the parent event.
                        var message = new ShowMapDrawerMessage(
                            entityTypeProcessorService.GetMapDrawerType(collectionItem.CollectionItem.EntityType),
                            new ShowNavigationDrawerArguments(collectionItem.Model, Event.TModelBase));
                        eventHub.Publish(message);
                    }

                    // This message ensures the tapped item is shown on the map
                    eventHub.Publish(new ShowEntitiesMessage(new[] { (IShareableModel)(object)model }));

                    // This message ensures the tapped item is selected on the map
                    eventHub.Publish(new EntityLocateMessage(model));
                }
            }
        }));

        public CommandEx PageOnAppearing => pageOnAppearing ?? (pageOnAppearing = new CommandEx(() =>
        {
            // Safe to call on every appearing, because SubscribeToMessages drops any existing
            // subscription first.
            SubscribeToMessages();
        }));

        public CommandEx PageOnDisappearing => pageOnDisappearing ?? (pageOnDisappearing = new CommandEx(() =>
        {
            UnsubscribeFromMessages();
        }));

        protected override Task OnNavigatingFrom(PageModelNavigationMode navMode)
        {
            // Stops reacting to hub messages once the page is leaving.
            UnsubscribeFromMessages();
            return base.OnNavigatingFrom(navMode);
        }

        protected override async Task OnNavigatedTo(PageModelNavigationEventArgs navEventArgs)
        {
            if (navEventArgs.Parameter is FavoriteableItem<Event> model)
            {
                if (model != null)
                {
                    // Other parameter types leave Event at its previous value.
                    await LoadEvent(model);
                }
            }

            if (Event == null)
            {
                // With no event loaded the page has nothing to show, so it closes itself.
                await GoBack(); // no event, go back
                return;
            }

            if (profile == null)
            {
                // The profile is read only once here; after that only authentication messages
                // refresh it.
                CheckProfileInfo();
            }

            if (Event != null && profile != null)
            {
                // A rider can't favorite their own event; when no profile is available the flag
                // keeps its previous value, which starts out false.
                CanFavoriteEvent = Event.TModelBase.RiderId != profile.RiderId;
            }

            await base.OnNavigatedTo(navEventArgs);
        }

        private void CheckProfileInfo()
        {
            profile = authService.CurrentAuthenticatedUserProfile;
            // Raising this also fires ShowEditChanged through the PropertyChanged handler.
            RaisePropertyChanged(nameof(ShowEditButton));
        }

        private void SingleEventViewPageModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ShowEditButton))
            {
                ShowEditChanged?.Invoke(this, ShowEditButton);
            }
        }

        private void SubscribeToMessages()
        {
            // Dropping first means repeated calls never leave two live subscriptions for either
            // message.
            UnsubscribeFromMessages();
            authStateChangedMessageToken = eventHub.SubscribeOnUiThread<AuthenticationStateChangedMessage>(msg =>
            {
                profile = authService.CurrentAuthenticatedUserProfile;
                RaisePropertyChanged(nameof(ShowEditButton));
            });

            eventRepoUpdatedMessageToken = eventHub.SubscribeOnUiThread<RepositoryUpdatedMessage<Event>>(async msg =>
            {
                // Reacts only to updates for the event on screen, matched by Guid.
                if (Event?.TModelBase != null && msg.Guid == Event.TModelBase.Guid)
                {
                    var updatedEvent = await eventService.GetEvent(msg.Guid);
                    // The freshly fetched model is wrapped with the current IsFavorited and
                    // ShareId, so favorite state and the shared-content path survive the reload.
                    await LoadEvent(new FavoriteableItem<Event>(updatedEvent) { IsFavorited = Event.IsFavorited, ShareId = Event.ShareId });
                }
            });
        }

        private void UnsubscribeFromMessages()
        {
            if (authStateChangedMessageToken != null)
            {
                eventHub.Unsubscribe<AuthenticationStateChangedMessage>(authStateChangedMessageToken);
                // Clearing the token makes repeated unsubscribe calls no-ops.
                authStateChangedMessageToken = null;
            }

            if (eventRepoUpdatedMessageToken != null)
            {
                eventHub.Unsubscribe<RepositoryUpdatedMessage<Event>>(eventRepoUpdatedMessageToken);
                eventRepoUpdatedMessageToken = null;
            }
        }

        private async Task LoadEvent(FavoriteableItem<Event> favoriteableEventModel)
        {
            // A null item or a null model leaves the page unchanged.
            if (favoriteableEventModel?.TModelBase == null)
            {
                return;
            }

            try
            {
                // Event is set before content loads, so the header shows right away, and it stays
                // set even if loading the content throws.
                Event = favoriteableEventModel;

                // Shared items start from an empty list that the share content fills below; other
                // items use the event service's content.
                var content = favoriteableEventModel.ShareId.HasValue
                    ? new List<ModelBase>()
                    : await eventService.GetEventContent(Event.TModelBase);

                if (favoriteableEventModel.ShareId.HasValue) // Shared, get the share content instead of the event
                {
                    var entities = await shareService.GetExternalShareEventContent(favoriteableEventModel.ShareId.Value, favoriteableEventModel.TModelBase.Guid);
                    if (entities != null)
                    {
                        foreach (var entity in entities)
                        {
                            // Only ModelWithLocation entities are kept from the share content; all
                            // other entities are dropped.
                            if (entity is ModelWithLocation model)
                            {
                                content.Add(model);
                            }
                        }
                    }
                }

                // A null result from the service leaves EventContent as it was.
                if (content != null)
                {
                    // Each content model is paired with the event item whose Id equals its Guid,
                    // and gets null when none matches; the ObservableCollection constructor runs
                    // this lazy query before the main-thread switch.
                    var items = content.Select(i => new CollectionItemViewModel
                    {
                        Model = i,
                        CollectionItem = Event?.TModelBase?.Items?.FirstOrDefault(
                            item => item.Id == i.Guid)
                    });
                    var newContent = new ObservableCollection<CollectionItemViewModel>(items);

                    await threadHelper.InvokeOnMainThreadAsync(() =>
                    {
                        // EventContent is bound by the page, so it is assigned on the main thread.
                        EventContent = newContent;
                    });
                }
            }
            catch (Exception e)
            {
                // Failures are logged and swallowed, so the page keeps whatever Event and
                // EventContent it already had.
                this.Log().Warn(e, "Failed to load event.");
            }
        }
    }
}
