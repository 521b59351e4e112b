/*
 * Backs the map drawer that shows one collection and its items. OnNavigatedTo accepts several
 * parameter shapes (a collection, a collection with its contents, a Guid, navigation arguments or
 * shared-content arguments). Each path sets the base Model and then rebuilds
 * CollectionItemViewModels by pairing the collection's items with loaded entities. A UI-thread
 * event subscription, kept in RefreshCollection, reloads the drawer whenever an updated collection
 * is published. Later calls such as FocusOnCollectionItem, DeleteCollection and the show-more menu
 * all act on the Collection currently held in Model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Controllers;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.PageModels.MapTab.TopDrawerViewModel;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.Collections;
using DalleVik.Portable.Services.Share;
using DalleVik.Portable.Synchronizer2;
using Splat;

namespace DalleVik.Portable.PageModels
{
    public class CollectionDrawerViewModel : TopDrawerViewModel, IEnableLogger, IDrawerWithNavigation
    {
        readonly ICollectionService collectionService;
        readonly ISynchronizer synchronizer2;
        readonly IEntityTypeProcessorService entityTypeProcessorService;
        readonly IMainMapController mapController;
        object parentModel;
        public object ParentModel
        {
            get => parentModel;
            set
            {
                if (object.Equals(parentModel, value))
                {
                    return;
                }

                parentModel = value;
                RaisePropertyChanged(nameof(ParentModel));
            }
        }

        public CollectionDrawerViewModel(
            ICollectionService collectionService,
            IVehicleDisplayService vehicleDisplayService,
            IAuthenticationService authenticationService,
            IUserDialogs dialogService,
            IConfigurationService configurationService,
            IExternalShareService shareService,
            IEventHub eventHub,
            ITopDrawerNavigationService topDrawerNavigationService,
            ISynchronizer synchronizer2,
            IEntityTypeProcessorService entityTypeProcessorService,
            IFeatureService featureService,
            INavigationService navigationService,
            IMainMapController mapController,
            IThreadInvocationHelper threadHelper)
            : base(vehicleDisplayService, authenticationService, dialogService, configurationService, shareService, eventHub, topDrawerNavigationService, featureService, navigationService, threadHelper)
        {
            this.collectionService = collectionService;
            this.synchronizer2 = synchronizer2;
            this.entityTypeProcessorService = entityTypeProcessorService;
            this.mapController = mapController;
            // IsModelReadOnly treats a null Profile as read-only, so until Profile is set every
            // collection is shown as read-only.
            LoadProfile();
        }

        /// <summary>
        /// The collection is editable only when it is loaded and belongs to the signed-in rider.
        /// For example, Collection.RiderId 5 with Profile.RiderId 7 gives true (read-only), while 5
        /// and 5 gives false.
        /// </summary>
        protected override bool IsModelReadOnly()
        {
            if (Collection == null || Profile is null)
            {
                return true;
            }

            return Collection.RiderId != Profile.RiderId;
        }

        IEnumerable<CollectionItemViewModel> collectionItemViewModels;
        public IEnumerable<CollectionItemViewModel> CollectionItemViewModels
        {
            get => collectionItemViewModels;
            private set
            {
                // The comparison is by reference for list values, and UpdateViewModels always
                // builds a new list, so each rebuild raises a notification.
                if (object.Equals(CollectionItemViewModels, value))
                {
                    return;
                }

                collectionItemViewModels = value;
                RaisePropertyChanged(nameof(CollectionItemViewModels));
            }
        }

        public Collection Collection =>
            Model as Collection;

        /// <summary>
        /// Holds whatever SubscribeOnUiThread returned. A non-null value marks the update
        /// subscription as already made, and HandleDone sets it back to null so the next navigation
        /// subscribes again.
        /// </summary>
        object refreshCollection;
        public object RefreshCollection
        {
            get => refreshCollection;
            private set
            {
                if (object.Equals(refreshCollection, value))
                {
                    return;
                }

                refreshCollection = value;
                RaisePropertyChanged(nameof(RefreshCollection));
            }
        }

        public override async Task OnNavigatedTo(object parameter)
        {
            // Subscribing only when nothing is stored keeps repeated navigations from stacking up
            // several handlers.
            if (RefreshCollection == null)
            {
                RefreshCollection = eventHub.SubscribeOnUiThread<ShowUpdatedCollectionOnMapMessage>(async message =>
                       {
                           // Model is replaced before the entities are fetched because
                           // GetCollectionEntities is given Collection, which reads from Model.
                           this.Model = message.Collection;

                           var models = await collectionService.GetCollectionEntities(Collection);
                           // The entities are fetched even when the message's collection has no
                           // items. In that case nothing is rebuilt and no reset message is sent.
                           if (message.Collection?.Items != null)
                           {
                               UpdateCollection(message.Collection, models);

                               eventHub.Publish(new CollectionResetMessage());
                           }
                       });
            }

            // If null, this collection drawer is not being opened with a collectionItem
            if (parameter != null)
            {
                if (parameter is ShowNavigationDrawerArguments navigationArgs)
                {
                    // The parent entity is recorded before the inner parameter is examined,
                    // whichever shape that parameter has.
                    ParentModel = navigationArgs.ParentEntity;
                    if (navigationArgs.Parameter is CollectionWithContents collectionWithContents)
                    {
                        Model = collectionWithContents.Collection;
                        UpdateCollection(collectionWithContents.Collection, collectionWithContents.Contents);
                    }
                    else if (navigationArgs.Parameter is ModelBase modelBase)
                    {
                        // A plain ModelBase only sets Model, so the item list keeps whatever it
                        // held before.
                        Model = modelBase;
                    }
                    else if (navigationArgs.Parameter is Guid guid)
                    {
                        var collection = await collectionService.GetCollection(guid);
                        // If no collection is found for the Guid, Model and the item list stay
                        // unchanged.
                        if (collection != null)
                        {
                            Model = collection;

                            var models = await collectionService.GetCollectionEntities(Collection);
                            UpdateCollection(Collection, models);
                        }
                    }

                    // Raised explicitly so bindings refresh even when the setter skipped because
                    // ParentModel was already equal.
                    RaisePropertyChanged(nameof(ParentModel));
                }
                else if (parameter is Collection myModel)
                {
                    Model = myModel;
                    var models = await collectionService.GetCollectionEntities(Collection);
                    UpdateCollection(myModel, models);
                }
                else if (parameter is CollectionWithContents c)
                {
                    Model = c.Collection;
                    UpdateCollection(c.Collection, c.Contents);
                }
                else if (parameter is SharedContentDrawerArguments)
                {
                    var args = (SharedContentDrawerArguments)parameter;

                    Model = args.Model;
                    Share = args.Share;

                    ParentModel = ((SharedContentDrawerArguments)parameter).ParentModel;

                    // Shared content is loaded through the share service using the share's Guid
                    // and the collection's Guid and items, not through the collection service.
                    System.Collections.Generic.IEnumerable<IShareableModel> models = await shareService.GetExternalShareCollectionModels(Share.Guid, Collection.Guid, Collection.Items);
                    try
                    {
                        // Cast is deferred, so an element that is not a ModelBase throws while
                        // UpdateViewModels enumerates it. That still happens inside this try
                        // block, and it is logged as a warning after UpdateCollection has already
                        // set Model.
                        System.Collections.Generic.IEnumerable<ModelBase> modelBases = models.Cast<ModelBase>();
                        UpdateCollection(args.Model as Collection, modelBases);
                    }
                    catch (Exception ex)
                    {
                        this.Log().Warn($"Unable to Cast IShareableModel to ModelWithLocation for Share {Share.Guid}.\n{ex.Message}");
                    }
                }
                else if (parameter is Guid guid)
                {
                    // Loads the collection by id and rebuilds its items, the same as the Guid case
                    // inside navigation arguments.
                    var collection = await collectionService.GetCollection(guid);
                    Model = collection;
                    var models = await collectionService.GetCollectionEntities(Collection);
                    UpdateCollection(Collection, models);
                }
            }

            // The menu command is rebuilt on every navigation, and vehicle sync is turned off for
            // collections whatever path was taken.
            SetCollectionShowMoreMenuCommand();

            IsSyncableToVehicle = false;
        }

        public async override Task SyncSavedExternalContent(System.Collections.Generic.IEnumerable<ShareItemCopy> shareItemCopies)
        {
            // Only the first copy whose entity type is Collection is used; copies of other entity
            // types are ignored.
            var collectionCopy = shareItemCopies?.FirstOrDefault(s => s?.EntityType == EntityType.Collection);
            if (collectionCopy == null)
            {
                return;
            }

            var updatedCollection = await collectionService.GetCollection(collectionCopy.CopyId);
            if (updatedCollection != null)
            {
                // Selects the saved copy (loaded by CopyId) on the map; if the lookup returns
                // null, nothing is selected.
                await mapController.SelectOnMap(updatedCollection, false);
            }
        }

        public virtual async Task FocusOnCollectionItem(CollectionItemViewModel itemViewModel, object drawerParameter = null)
        {
            await Task.Delay(0);

            if (itemViewModel == null || itemViewModel.CollectionItem == null)
            {
                return;
            }

            // With no loaded model, the item opens through shared-content arguments that carry the
            // current Share and Collection. Because itemViewModel.Model is null here, only a
            // drawerParameter that is a ModelBase supplies the model; any other drawerParameter
            // yields null.
            if (itemViewModel.Model == null)
            {
                await this.mapController.SelectOnMap(entityTypeProcessorService.GetMapDrawerType(itemViewModel.CollectionItem.EntityType), new SharedContentDrawerArguments(Share, drawerParameter as ModelBase ?? itemViewModel.Model, Collection), itemViewModel.CollectionItem.Id.ToString(), entityTypeProcessorService.GetOverlayName(itemViewModel.CollectionItem.EntityType), true);

            }
            else
            {
                // An explicit drawerParameter takes priority. Otherwise a read-only collection
                // passes the already loaded model, and an editable one passes the item's Id.
                var args = new ShowNavigationDrawerArguments(drawerParameter ?? (IsModelReadOnly() ? itemViewModel.Model : itemViewModel.CollectionItem.Id), Collection);
                await this.mapController.SelectOnMap(entityTypeProcessorService.GetMapDrawerType(itemViewModel.CollectionItem.EntityType), args, itemViewModel.CollectionItem.Id.ToString(), entityTypeProcessorService.GetOverlayName(itemViewModel.CollectionItem.EntityType), true, true);
            }
        }

        protected void ConfirmDeleteCollection()
        {
            // DeleteCollection runs only from the confirm choice; cancelling does nothing.
            ConfirmAction(
                StringResources.ActionSheetConfirm,
                StringResources.ActionSheetCancel,
                StringResources.ActionSheetTitleDeleteCollection,
                string.Empty,
                () => DeleteCollection(),
                null);
        }

        protected async Task DeleteCollection()
        {
            // The drawer is closed before the delete, and also when Collection is null.
            CloseDrawerCommand.Execute(null);

            if (Collection == null)
            {
                return;
            }

            await collectionService.DeleteCollection(Collection);
            // Model is cleared after the delete and before the collection synchronization runs.
            this.Model = null;

            await synchronizer2.Synchronize<Collection>(SyncType.CVC, false);
        }

        protected void EditCollection()
        {
            eventHub.Publish(new EditMapEntityMessage<Collection>(Collection));
        }

        /// <summary>
        /// Walks Collection.Items in order and pairs each item with the first model whose GuidKey
        /// equals the item's Id as a string. Items with no match are dropped: items A, B, C with
        /// models for A and C give two view models, A then C. If the collection or its item list is
        /// null, the early return leaves the previous list in place.
        /// </summary>
        protected void UpdateViewModels(IEnumerable<ModelBase> models)
        {
            var itemViewModels = new List<CollectionItemViewModel>();
            if (Collection == null || this.Collection.Items == null)
            {
                return;
            }
            foreach (var item in Collection.Items)
            {
                var model = models.FirstOrDefault(m => m.GuidKey == item.Id.ToString());
                if (model != null)
                {
                    // Share is passed to each item, so items built from shared content carry that
                    // share.
                    itemViewModels.Add(new CollectionItemViewModel(item, model, Share));
                }
            }

            CollectionItemViewModels = itemViewModels;
        }

        protected override Task HandleDone()
        {
            // Only the subscription marker is cleared here; the base HandleDone is not called.
            RefreshCollection = null;

            return Task.CompletedTask;
        }

        /// <summary>
        /// Builds an action sheet with edit, delete and cancel entries. Each choice tags an
        /// analytics event with the option chosen before it acts.
        /// </summary>
        protected void SetCollectionShowMoreMenuCommand()
        {
            ShowMoreMenuCommand = new CommandEx(() =>
            {
                TagMapDrawerEvent(AnalyticsEventTags.MapPage.TapMapDrawerOptions);

                var config = new ActionSheetConfig();
                config.Add(
                    StringResources.EditText,
                    () =>
                    {
                        TagMapDrawerEvent(AnalyticsEventTags.MapPage.SelectMapDrawerOptions, "item chosen", "edit");
                        EditCollection();
                    });
                config.Add(
                    StringResources.ActionSheetDeleteCollection,
                    () =>
                    {
                        TagMapDrawerEvent(AnalyticsEventTags.MapPage.SelectMapDrawerOptions, "item chosen", "delete");
                        ConfirmDeleteCollection();
                    });
                config.Add(
                    StringResources.ActionSheetCancel,
                    () =>
                    {
                        TagMapDrawerEvent(AnalyticsEventTags.MapPage.SelectMapDrawerOptions, "item chosen", "cancel");
                    });

                DialogService.ActionSheet(config);
            });
        }

        private void UpdateCollection(Collection collection, IEnumerable<ModelBase> models)
        {
            // Model must be set first because UpdateViewModels reads the collection through Model.
            Model = collection;
            UpdateViewModels(models);
        }
    }
}
