/*
 * Drives the map drawer for a single event. On navigation it accepts either a shared-content
 * argument or an event, checks the signed-in user's favorites, loads the event's contents and
 * passes them to UpdateViewModels. Ownership decides what the user can do: IsModelReadOnly
 * compares the event's RiderId with Profile.RiderId, and that result drives IsFavoritable and how
 * nested collections are focused. Sharing and favoriting first require login. The options menu
 * offers edit, which opens a modal editor, and cancel, which deletes the event and its linked
 * community post, then synchronizes and clears the model.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Controllers;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.Collections;
using DalleVik.Portable.Services.Events;
using DalleVik.Portable.Services.Favorites;
using DalleVik.Portable.Services.Share;
using DalleVik.Portable.Synchronizer2;
using Splat;

namespace DalleVik.Portable.PageModels
{
	public class EventDrawerViewModel : CollectionDrawerViewModel
    {
        private readonly IEventService eventService;
        private readonly IFavoritesService favoritesService;
        private readonly IReshareService<Event> eventShareService;
        private readonly ICommunityService communityService;
        /// <summary>
        /// Holds the same synchronizer that is passed to the base class; here it is used only to
        /// synchronize the event after a delete attempt.
        /// </summary>
        private readonly ISynchronizer synchronizer;

        private CommandEx expandImage;

        /// <summary>
        /// Backing field, changed through IsFavorited so that bindings are notified only on a real
        /// change.
        /// </summary>
        private bool isFavorited;

        public EventDrawerViewModel(
            ICollectionService collectionService,
            IEventService eventService,
            IReshareService<Event> eventShareService,
            IVehicleDisplayService vehicleDisplayService,
            IAuthenticationService authenticationService,
            IUserDialogs dialogService,
            IConfigurationService configurationService,
            IExternalShareService shareService,
            IEventHub eventHub,
            ITopDrawerNavigationService topDrawerNavigationService,
            ISynchronizer synchronizer2,
            IEntityTypeProcessorService entityTypeProcessorService,
            IFavoritesService favoritesService,
            IFeatureService featureService,
            INavigationService navigationService,
            ICommunityService communityService,
            IMainMapController mapController,
            IThreadInvocationHelper threadHelper) : base(collectionService,
                                                         vehicleDisplayService,
                                                         authenticationService,
                                                         dialogService,
                                                         configurationService,
                                                         shareService,
                                                         eventHub,
                                                         topDrawerNavigationService,
                                                         synchronizer2,
                                                         entityTypeProcessorService,
                                                         featureService,
                                                         navigationService,
                                                         mapController,
                                                         threadHelper)
        {
            this.eventService = eventService;
            this.favoritesService = favoritesService;
            this.eventShareService = eventShareService;
            this.communityService = communityService;
            this.synchronizer = synchronizer2;

            // Profile feeds IsModelReadOnly, and while Profile is null every event counts as
            // read-only.
            LoadProfile();
        }

        #region -- Public properties --

        /// <summary>
        /// This is null whenever Model is null or not an Event, which is why the members below
        /// check Event before using it.
        /// </summary>
        public Event Event => Model as Event;

        public bool IsFavorited
        {
            get => isFavorited;
            set
            {
                if (isFavorited != value)
                {
                    isFavorited = value;
                    RaisePropertyChanged(nameof(IsFavorited));
                }
            }
        }

        public bool IsSaveable => IsModelSaveable();

        /// <summary>
        /// Favoriting is offered only for events the user does not own, including when Event or
        /// Profile is null, because IsModelReadOnly returns true in those cases.
        /// </summary>
        public bool IsFavoritable => IsModelReadOnly();

        /// <summary>
        /// A new command is built on every get, and the reshare and analytics tag run only after
        /// EnsureLoggedIn returns true.
        /// </summary>
        public override CommandEx ShareCommand => new CommandEx(async () =>
        {
            if (await authenticationService.EnsureLoggedIn(StringResources.GuestLogInToShareEvents))
            {
                await eventShareService.Reshare(Event);
                App.Localytics.TagEvent(AnalyticsEventTags.MapPage.Share);
            }
        });

		public CommandEx ToggleFavoriteCommand => new CommandEx(async () =>
        {
            if (await this.authenticationService.EnsureLoggedIn(StringResources.GuestLogInToFavoriteEvents))
            {
                await this.ToggleFavoriteForEvent();
            }
        });

        /// <summary>
        /// The list is rebuilt from Event.AllImages on every read; a missing event or a null image
        /// list gives an empty collection instead of null.
        /// </summary>
        public ObservableCollection<ImageModel> ImageList => Event != null ? new ObservableCollection<ImageModel>(Event.AllImages ?? new List<ImageModel>()) : new ObservableCollection<ImageModel>();

        public CommandEx ExpandImage => expandImage ?? (expandImage = new CommandEx(async imageSource =>
        {
            if (Event != null)
            {
                // The parameter must be an ImageModel or the cast throws. IndexOf searches a fresh
                // copy of AllImages and returns -1 if the image is absent, and that index sets the
                // carousel's starting position.
                var imageIndex = ImageList.IndexOf((ImageModel)imageSource);
                await navigationService.NavigateToModal<ImageCarouselPageModel>(new ImageCarouselArguments{ Images = Event.AllImages, Title = Event.Name, Index = imageIndex, ShowCloseButton = true }, true);
            }
        }));

        #endregion

        #region -- Overrides --

        public override async Task OnNavigatedTo(object parameter)
        {
            try
            {
                if (parameter != null)
                {
                    // This starts empty so guests always get IsFavorited false; for signed-in
                    // users it becomes their favorites filtered to events.
                    IEnumerable<Event> eventsList = new List<Event>();
                    if(authenticationService.IsUserAuthenticated)
                    {
                        var favorites = await favoritesService.GetAllFavorites();
                        eventsList = favorites?.OfType<Event>();
                    }
                    if (parameter is SharedContentDrawerArguments args)
                    {
                        // Share has to be set here because the next call reads Share.Guid.
                        Share = args.Share;
                        Model = args.Model;
                        
                        // Content for a shared event comes from the share service, keyed by both
                        // the share guid and the event guid, not from eventService.
                        var externalEvents = await shareService.GetExternalShareEventContent(Share.Guid, Event.Guid);
                        IsFavorited = Event != null && eventsList.Any(x => x.Guid == Event.Guid);
                        UpdateViewModels(externalEvents.OfType<ModelWithLocation>());
                    }
                    else if (parameter is Event eventModel)
                    {
                        Model = eventModel;
                        IsFavorited = eventsList.Any(x => x.Guid == eventModel.Guid);
                        var eventContents = await eventService.GetEventContent(eventModel);
                        UpdateViewModels(eventContents);
                    }

                    // Event is computed from Model, so its change is raised explicitly for
                    // bindings.
                    RaisePropertyChanged(nameof(Event));
                    // Event drawers never offer syncing to the vehicle, whatever the base class
                    // set.
                    IsSyncableToVehicle = false;
                    // Replaces the inherited options menu with the event's edit and cancel sheet.
                    SetEventShowMoreMenuCommand();
                }
            }
            catch(Exception ex)
            {
                // Any failure is only logged as a warning, and the drawer keeps whatever state was
                // set before the exception.
                this.Log().Warn("Failed to complete load after navigation: " + ex.Message);
            }
        }

        /// <summary>
        /// For a collection inside an event the user does not own, the contents are fetched scoped
        /// to this event and passed on as a CollectionWithContents, replacing the caller's
        /// drawerParameter. Every other item goes to the base class unchanged.
        /// </summary>
        public override async Task FocusOnCollectionItem(CollectionItemViewModel itemViewModel, object drawerParameter = null)
        {
            if (itemViewModel.CollectionItem.EntityType == EntityType.Collection && IsModelReadOnly())
            {
                var collectionContents = await eventService.GetEventCollectionContent(Event.Guid, itemViewModel.Model.Guid);
                var eventCollection = new CollectionWithContents((Collection)itemViewModel.Model, collectionContents);
                drawerParameter = eventCollection;
            }

            await base.FocusOnCollectionItem(itemViewModel, drawerParameter);
        }

        #endregion

        protected void SetEventShowMoreMenuCommand()
        {
            ShowMoreMenuCommand = new CommandEx(() =>
            {
                TagMapDrawerEvent(AnalyticsEventTags.MapPage.TapMapDrawerOptions);

                // The sheet has an empty title, and each option logs the chosen item for analytics
                // before it acts.
                var config = new ActionSheetConfig().SetTitle(string.Empty);
                config.Add(StringResources.CreateEventPageTitleEditMode, async () =>
                {
                    TagMapDrawerEvent(AnalyticsEventTags.MapPage.SelectMapDrawerOptions, "item chosen", "edit");
                    await EditEvent();
                });
                config.Add(StringResources.CancelEvent, () =>
                {
                    TagMapDrawerEvent(AnalyticsEventTags.MapPage.SelectMapDrawerOptions, "item chosen", "delete");
                    DeleteEvent();
                });
                config.Add(StringResources.ActionSheetCancel, () => TagMapDrawerEvent(AnalyticsEventTags.MapPage.SelectMapDrawerOptions, "item chosen", "cancel"));
                DialogService.ActionSheet(config);
            });
        }

        /// <summary>
        /// For example, with Profile.RiderId 7, an event with RiderId 7 gives false (owned and
        /// editable) and one with RiderId 9 gives true.
        /// </summary>
        protected override bool IsModelReadOnly() => Event == null || Profile == null ? true : Event?.RiderId != Profile.RiderId;

        protected override bool IsModelSaveable() => false;
        
        protected override bool IsModelShareable() => true;

        /// <summary>
        /// The delete runs only after the user confirms; choosing cancel in the confirmation does
        /// nothing.
        /// </summary>
        private void DeleteEvent()
        {
            if (Event == null)
                return;

            ConfirmAction(StringResources.OkButtonText,
                          StringResources.CancelString,
                          StringResources.CancelEventConfirmationTitle,
                          StringResources.CancelEventConfirmationMessage,
                          async () =>
             {
                 // The drawer is closed before any network work starts.
                 CloseDrawerCommand.Execute(null);
                 try
                 {
                     // The linked community post is deleted only after the event delete succeeds;
                     // any exception skips it.
                     await eventService.DeleteEvent(Event);
                     if (Event.AssociatedCommunityPostId.HasValue)
                     {
                         await communityService.DeleteCommunityPost(Event.AssociatedCommunityPostId.Value.ToString());
                     }
                 }
                 catch (InvalidOperationException)
                 {
                     // Do nothing
                 }
                 catch (NetworkUnreachableException)
                 {
                     // Unreachable network gets its own message; every other failure except
                     // InvalidOperationException falls to the general alert below.
                     await DialogService.AlertAsync(StringResources.TryAgainWithBetterConnectivity, null, StringResources.OkButtonText);
                 }
                 catch (Exception ex)
                 {
                     await DialogService.AlertAsync(StringResources.TryAgainLater, StringResources.UnableToDeleteCommunityPostForEvent, StringResources.OkButtonText);
                     this.Log().Error(ex, "Unable to delete community post");
                 }

                 try
                 {
                     // Synchronization runs even when the delete failed, and its errors are only
                     // logged.
                     await synchronizer.Synchronize<Event>(Event.Guid, SyncType.CVC);
                 }
                 catch (Exception ex)
                 {
                     this.Log().Error(ex, "Unable to synchronize event");
                 }

                 // Clearing Model also makes Event null.
                 Model = null;
             },
             () => Task.CompletedTask);
        }

        /// <summary>
        /// The favorites service is called first, and the flag flips only if that call finishes
        /// without throwing; exceptions propagate out of the command.
        /// </summary>
        private async Task ToggleFavoriteForEvent()
        {
            if (Event == null)
                return;

            if (IsFavorited)
            {
                await this.favoritesService.RemoveFavorite(Event.Guid);
            }
            else
            {
                // A favorite added from shared content records the share's guid; otherwise the
                // guid is null.
                await this.favoritesService.AddFavorite(Event, Share?.Guid);
            }

            IsFavorited = !IsFavorited;
        }

        private async Task EditEvent()
        {
            if (Event is Event eventModel)
            {
                // The editor receives the result of Clone cast to Event, not the drawer's own
                // Event instance.
                var editEventArgs = new CreateEventArguments(eventModel.Clone() as Event, true, false);
                await navigationService.NavigateToModal<CreateEventInfoPageModel>(editEventArgs, true);
            }
        }
	}
}
