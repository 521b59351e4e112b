/*
 * Edits a collection's name, description and item list, and saves it in either create or edit
 * mode. Navigation arguments set the mode and may supply an existing collection plus models to
 * add; these are merged with what the collection service already holds into view-model rows. When
 * the name is still empty after that, a numbered default name is generated. Saving copies the
 * edited fields into CurrentCollection and rebuilds its items through the service. It then upserts
 * the collection, leaves the page, publishes a map-update message and finally synchronizes
 * collections.
 */
namespace DalleVik.Portable.PageModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;

    using DalleVik.Portable.Common.Events;
    using DalleVik.Portable.Models;
    using DalleVik.Portable.Models.Messages;
    using DalleVik.Portable.Services;
    using DalleVik.Portable.Services.Collections;

    public class EditCollectionPageModel : PageModelBase
    {
        /// <summary>
        /// Create mode shows the create label, a "new" title and no cancel button; edit mode shows
        /// the save label, an "edit" title and a cancel button.
        /// </summary>
        public enum PageModes
        {
            CreateCollection,
            EditCollection
        }

        private readonly ICollectionService collectionService;
        private readonly IEventHub eventHub;

        private readonly INavigationService navigationService;

        /// <summary>
        /// Starts as an empty-named placeholder and is replaced only when navigation arguments
        /// carry a collection.
        /// </summary>
        private Collection collection;

        private PageModes pageModes;
        private string collectionName;
        private string collectionDescription;
        private ObservableCollection<CollectionItemViewModel> collectionItems = new ObservableCollection<CollectionItemViewModel>();

        public EditCollectionPageModel(
            ICollectionService collectionService,
            IEventHub eventHub,
            INavigationService navigationService)
        {
            this.collectionService = collectionService;
            this.eventHub = eventHub;
            this.navigationService = navigationService;

            this.CurrentCollection = new Collection
                                            {
                                                Name = string.Empty,
                                                Description = string.Empty
                                            };
            this.CollectionName = string.Empty;
            this.CollectionDesc = string.Empty;
        }

        public Collection CurrentCollection
        {
            get => this.collection;

            private set
            {
                if (Equals(this.collection, value))
                {
                    return;
                }

                this.collection = value;
                this.RaisePropertyChanged(nameof(this.CurrentCollection));
            }
        }

        public PageModes PageMode
        {
            get => this.pageModes;

            // DoneButtonText, PageTitle and IsCancelButtonVisible are computed from the mode, so a
            // mode change raises their notifications as well.
            set
            {
                if (this.pageModes == value)
                {
                    return;
                }

                this.pageModes = value;
                this.RaisePropertyChanged(nameof(this.DoneButtonText));
                this.RaisePropertyChanged(nameof(this.PageTitle));
                this.RaisePropertyChanged(nameof(this.IsCancelButtonVisible));
                this.RaisePropertyChanged(nameof(this.PageMode));
            }
        }


        public string DoneButtonText =>
            this.PageMode == PageModes.CreateCollection
                ? StringResources.ToolbarItemCreate
                : StringResources.SaveText;

        public string PageTitle =>
            this.PageMode == PageModes.CreateCollection
                ? StringResources.NewCollectionText.ToUpper()
                : StringResources.EditCollectionText.ToUpper();

        public bool IsCancelButtonVisible => this.PageMode == PageModes.EditCollection;


        public string CollectionName
        {
            get => this.collectionName;

            set
            {
                if (string.Equals(this.collectionName, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.collectionName = value;
                this.RaisePropertyChanged(nameof(this.CollectionName));
            }
        }

        public string CollectionDesc
        {
            get => this.collectionDescription;

            set
            {
                if (string.Equals(this.collectionDescription, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.collectionDescription = value;
                this.RaisePropertyChanged(nameof(this.CollectionDesc));
            }
        }

        public ObservableCollection<CollectionItemViewModel> CollectionItems
        {
            get => this.collectionItems;

            // The remove command property is notified too; every read of a command property builds
            // a new CommandEx, so a binding re-reads it.
            set
            {
                if (Equals(this.CollectionItems, value))
                {
                    return;
                }

                this.collectionItems = value;
                this.RaisePropertyChanged(nameof(this.RemoveItemFromCollectionCommand));
                this.RaisePropertyChanged(nameof(this.CollectionItems));
            }
        }

        public CommandEx CancelCommand => new CommandEx(
            async () =>
            {
                await this.GoBack();
            });

        /// <summary>
        /// The parameter is the tapped row; anything that is not a CollectionItemViewModel is
        /// ignored.
        /// </summary>
        public CommandEx RemoveItemFromCollectionCommand => new CommandEx(
            selectedItem =>
            {
                if (selectedItem is CollectionItemViewModel itemToRemove)
                {
                    this.CollectionItems.Remove(itemToRemove);
                }
            });

        public CommandEx CreateCollectionCommand => new CommandEx(
            async () =>
            {
                // Edited text is copied into the model only here, so cancelling leaves
                // CurrentCollection's name and description as they were loaded.
                this.CurrentCollection.Name = this.CollectionName;
                this.CurrentCollection.Description = this.CollectionDesc;
                var items = this.CollectionItems.Select(i => i.Model);
                // Items are cleared first, so the saved item set comes only from the rows still in
                // CollectionItems, passed through AddModelsToCollection.
                this.CurrentCollection.Items = new List<CollectionItem>();
                var updatedCollection = this.collectionService.AddModelsToCollection(this.CurrentCollection, items);
                await this.collectionService.UpsertCollection(updatedCollection);
                // Edit mode hands the updated collection back to the previous page; create mode
                // was opened modally and simply closes.
                if (this.PageMode == PageModes.EditCollection)
                {
                    await this.GoBack(updatedCollection);
                }
                else
                {
                    await this.navigationService.PopModal();
                }

                // The map message and synchronization run after navigation, so the page is already
                // gone while the sync is awaited.
                this.eventHub.Publish(new ShowUpdatedCollectionOnMapMessage { Collection = updatedCollection });
                await this.collectionService.SynchronizeCollections();
            });

        public override async Task OnNavigatingTo(object args)
        {
            // Arguments of any other type leave create mode and the empty placeholder collection
            // in place.
            if (args is EditCollectionPageModelArguements navParams)
            {
                this.PageMode = navParams.Mode;
                if (navParams.Collection != null)
                {
                    this.CurrentCollection = navParams.Collection;
                    this.CollectionName = this.CurrentCollection.Name;
                    this.CollectionDesc = this.CurrentCollection.Description;
                    await this.PopulateCollectionItems(navParams.CollectionModels);
                }
            }

            // The check is against an exact empty string, so a null name loaded from a collection
            // is not replaced.
            if (this.CollectionName == string.Empty)
            {
                this.CollectionName = await this.GetUniqueNameForCollection();
            }
        }

        /// <summary>
        /// Builds one row per model: the service's entities for this collection, or none if it
        /// returns null, followed by any incoming models. Rows are appended to whatever
        /// CollectionItems already holds.
        /// </summary>
        private async Task PopulateCollectionItems(IEnumerable<ModelBase> incomingModels)
        {
            
            var entities = await this.collectionService.GetCollectionEntities(this.CurrentCollection);
            if (entities == null)
            {
                entities = new List<ModelWithLocation>();
            }
            if (incomingModels != null && incomingModels.Any())
            {
                var incomingModelClones = incomingModels.Select(it => it);
                
                entities = entities.Concat(incomingModelClones);
            }

            // AddModelsToCollection is called here only when the collection has no items; its
            // return value is not used.
            if (this.CurrentCollection.Items == null || !this.CurrentCollection.Items.Any())
            {
                this.collectionService.AddModelsToCollection(this.CurrentCollection, entities);
            }

            foreach (var model in entities)
            {
                this.CollectionItems.Add(new CollectionItemViewModel
                {
                    Model = model,
                    CollectionItem = this.CurrentCollection?.Items?.FirstOrDefault(a => a.Id == model.Guid)
                });
            }
        }

        /// <summary>
        /// Tries the resource prefix with 1, 2, 3, and so on, returning the first name that no
        /// existing collection has. For example, if the collections are named with the prefix plus
        /// 1 and plus 2, the loop rejects both and returns the prefix plus 3. Matching uses
        /// ordinal, case-sensitive ==.
        /// </summary>
        private async Task<string> GetUniqueNameForCollection()
        {
            var collections = await this.collectionService.GetCollections();
            var newCollectionName = string.Empty;

            var uniqueNumber = 1;
            var stillLooking = true;

            while (stillLooking)
            {
                var potentialCollectionName = $"{StringResources.CollectionText} {uniqueNumber}";
                if (!collections.Any(c => c.Name == potentialCollectionName))
                {
                    stillLooking = false;
                    newCollectionName = potentialCollectionName;
                }

                uniqueNumber++;
            }

            return newCollectionName;
        }
    }
}
