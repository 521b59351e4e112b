/*
 * Lets the user add a set of models to an existing collection or start a new collection holding
 * them. The constructor loads the collections in the background into ListItems, and OnNavigatingTo
 * fills ItemsToAdd from the navigation parameter. Choosing a list entry goes through
 * SelectedCollection into EditCollectionCommand, which saves, announces, closes the page and then
 * synchronizes. OnAppearing and OnDisappearing pair up to start and stop listening for
 * connectivity changes, with the subscription token held in a field.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.Collections;
namespace DalleVik.Portable.PageModels
{
    public class AddToCollectionPageModel : PageModelBase
    {
        /// <summary>
        /// Constant true for the page's lifetime; nothing in this class changes it.
        /// </summary>
        public bool IsMultiSelectionDisabled { get; } = true;
        readonly IEventHub eventHub;
        readonly ICollectionService collectionService;
        readonly INavigationService navigationService;
        readonly INetworkConnectivityService networkConnectivityService;
        /// <summary>
        /// Non-null only while subscribed, so it doubles as the guard against subscribing twice.
        /// </summary>
        object networkChangedMessageToken;
        ObservableCollectionEx<SelectableListItem<ModelBase>> listItems = new ObservableCollectionEx<SelectableListItem<ModelBase>>();
        ObservableCollectionEx<ModelBase> itemsToAdd = new ObservableCollectionEx<ModelBase>();
        readonly IThreadInvocationHelper threadHelper;
        bool hasConnectivity = true;

        public AddToCollectionPageModel(
            ICollectionService collectionService,
            IEventHub eventHub,
            INavigationService navigationService,
            INetworkConnectivityService networkConnectivityService,
            IThreadInvocationHelper threadHelper)
        {
            this.eventHub = eventHub;
            this.collectionService = collectionService;
            this.navigationService = navigationService;
            this.networkConnectivityService = networkConnectivityService;
            this.threadHelper = threadHelper;

            // Collections are fetched off the calling thread, and ListItems is replaced from there
            // once they arrive; a null result leaves the initial empty list in place.
            threadHelper.InvokeOnBackgroundThread(async () =>
            {
                var result = await this.collectionService.GetCollections();
                if (result != null)
                {
                    ListItems = CreateObservableCollection(result.ToList());
                }
            });
        }

        public SelectableListItem<ModelBase> SelectedCollection
        {
            // Always reads as null, so a bound view reads back an empty selection after each pick
            // and the same entry can be picked again.
            get => null;
            set
            {
                // Since the getter is null, only a null value returns here, and every non-null
                // selection runs the command.
                if (Equals(SelectedCollection, value))
                    return;

                EditCollectionCommand.Execute(value.TModelBase);

                RaisePropertyChanged(nameof(SelectedCollection));
            }
        }

        public ObservableCollectionEx<SelectableListItem<ModelBase>> ListItems
        {
            get => listItems;
            set
            {
                if (Equals(ListItems, value))
                    return;
                listItems = value;
                RaisePropertyChanged(nameof(ListItems));
            }
        }

        /// <summary>
        /// A new command object is built on every read. A non-null parameter is treated as the
        /// target collection. Null opens the editor for a new, empty collection that is pre-filled
        /// with ItemsToAdd.
        /// </summary>
        public CommandEx EditCollectionCommand => new CommandEx(async collection =>
        {
            if (collection != null)
            {
                Collection selectedCollection = collection as Collection;

                // The service returns the collection to save; the upsert, the map message and the
                // later sync all use that returned object rather than the selected one.
                Collection updatedCollection = collectionService.AddModelsToCollection(selectedCollection, ItemsToAdd);

                await collectionService.UpsertCollection(updatedCollection, true);

                eventHub.Publish(new ShowUpdatedCollectionOnMapMessage { Collection = updatedCollection });

                // The modal is dismissed before synchronization is awaited, so leaving the page
                // does not wait on the sync.
                await navigationService.PopModal();

                await collectionService.SynchronizeCollections();
            }
            else
            {
                await navigationService.NavigateTo<EditCollectionPageModel>(new EditCollectionPageModelArguements() { Collection = new Collection() { Name = String.Empty, Description = String.Empty }, CollectionModels = ItemsToAdd });
            }
        });

        public ObservableCollectionEx<ModelBase> ItemsToAdd
        {
            get => itemsToAdd;
            set
            {
                if (Equals(ItemsToAdd, value))
                    return;
                itemsToAdd = value;
                RaisePropertyChanged(nameof(ItemsToAdd));
            }
        }

        public CommandEx BackCommand => new CommandEx(async () =>
        {
            await GoBack();
        });

        public bool HasConnectivity
        {
            get => hasConnectivity;
            set
            {
                if (hasConnectivity == value)
                    return;
                hasConnectivity = value;
                RaisePropertyChanged(nameof(HasConnectivity));
            }
        }

        public override Task OnAppearing()
        {
            // Read the current state up front, since the subscription below only reports later
            // changes.
            HasConnectivity = networkConnectivityService.CanMakeNetworkCall();
            SubscribeToNetworkChangedMessages();
            return base.OnAppearing();
        }

        public override Task OnDisappearing()
        {
            UnSubscribeToNetworkChangedMessages();
            return base.OnDisappearing();
        }

        public override Task OnNavigatingTo(object parameter)
        {
            if (parameter is IEnumerable<ModelBase> items)
            {
                var list = items.ToList();
                // Newest first. Items without a creation date are compared as their type's default
                // value.
                list?.Sort((x, y) => y.CreationDate.GetValueOrDefault().CompareTo(x.CreationDate.GetValueOrDefault()));

                ItemsToAdd = new ObservableCollectionEx<ModelBase>(list);
            }

            return Task.CompletedTask;
        }

        ObservableCollectionEx<SelectableListItem<ModelBase>> CreateObservableCollection(List<Collection> items)
        {
            // Sorts the caller's list in place, newest first, before wrapping each collection for
            // selection.
            items.Sort((x, y) => y.CreationDate.GetValueOrDefault().CompareTo(x.CreationDate.GetValueOrDefault()));

            // Select is lazy; the wrappers are created while the loop below enumerates it.
            var transformed = items.Select(modelBase =>
            {
                var selectableListItem = new SelectableListItem<ModelBase>
                {
                    TModelBase = modelBase
                };
                return selectableListItem;
            });

            var resultSet = new ObservableCollectionEx<SelectableListItem<ModelBase>>();

            foreach (var item in transformed)
            {
                resultSet.Add(item);
            }

            return resultSet;
        }

        void SubscribeToNetworkChangedMessages()
        {
            // Skips a second subscription if OnAppearing runs again without an OnDisappearing in
            // between.
            if (networkChangedMessageToken == null)
            {
                networkChangedMessageToken = eventHub.Subscribe<NetworkChangedMessage>(
                    msg => HasConnectivity = msg.NewAccess.CanMakeNetworkCall());
            }
        }

        void UnSubscribeToNetworkChangedMessages()
        {
            if (networkChangedMessageToken != null)
            {
                eventHub.Unsubscribe<NetworkChangedMessage>(networkChangedMessageToken);
                // Cleared so the next OnAppearing subscribes again.
                networkChangedMessageToken = null;
            }
        }
    }
}
