/*
 * Hosts the tabbed item lists and the toolbar state they share with the multi-select service. The
 * service's mode and options-bar events, plus event-hub messages, are mirrored into flags that
 * drive the enable, cancel and Done icons and the logo. With a non-null navigation parameter the
 * page runs in modal picking mode: the given models are preselected and Done returns the selection
 * to the caller. Otherwise the user toggles multi-select and can add the selected items to a
 * collection or delete them after confirming. A Type passed as the navigated-to parameter picks
 * the tab to show.
 */
namespace DalleVik.Portable.PageModels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using Acr.UserDialogs;

    using DalleVik.Portable.Common.Events;
    using DalleVik.Portable.Models;
    using DalleVik.Portable.Services;
    using Splat;

    public class ItemListTabbedPageModel : PageModelBase, Splat.IEnableLogger
    {
        private readonly IEventHub eventHub;
        private readonly IMultiSelectService multiSelectService;

        private readonly IUserDialogs dialogService;
        private readonly INavigationService navigationService;

        /// <summary>
        /// Set only by OnNavigatingTo when it receives a parameter, and never cleared afterwards.
        /// </summary>
        private bool isModalMode;

        private IFeatureService featureService;
        private bool areAllListsInSelectionMode;

        public ItemListTabbedPageModel(IFeatureService featureService, IEventHub eventHub, IMultiSelectService multiSelectService, IUserDialogs dialogService, INavigationService navigationService)
        {
            this.FeatureService = featureService;
            this.eventHub = eventHub;
            this.multiSelectService = multiSelectService;
            this.dialogService = dialogService;
            this.navigationService = navigationService;

            // Copies the service's current mode before subscribing, so the icons are right even if
            // no change event follows.
            this.AreAllListsInSelectionModeProperty = this.multiSelectService.IsMultiSelectMode;
            this.multiSelectService.MultiSelectModeChanged += this.MultiSelectService_MultiSelectModeChanged;
            this.multiSelectService.MultiSelectOptionsBarVisibilityChanged += this.MultiSelectService_MultiSelectOptionsBarVisibilityChanged;
            // The icon visibility is notified again on sign-in changes; the values do not depend
            // on authentication state, so this only prompts bindings to re-read them.
            this.eventHub.Subscribe<AuthenticationStateChangedMessage>(msg =>
            {
                this.RaisePropertyChanged(nameof(this.IsMultiSelectEnableIconVisible));
                this.RaisePropertyChanged(nameof(this.IsMultiSelectCancelIconVisible));
            });

            // Ends selection across all lists and tags it as a cancel.
            this.eventHub.Subscribe<DisableMultiSelectMessage>(msg =>
            {
                this.AreAllListsInSelectionModeProperty = false;
                this.multiSelectService.SetMultiSelectMode(false, true);
                this.RaisePropertyChanged(nameof(this.IsMultiSelectEnableIconVisible));
                this.RaisePropertyChanged(nameof(this.IsMultiSelectCancelIconVisible));
                App.Localytics.TagEvent(AnalyticsEventTags.RidesListPage.CancelMultiSelect);
            });
        }

        public IFeatureService FeatureService
        {
            get => this.featureService;
            set
            {
                if (object.Equals(this.featureService, value))
                {
                    return;
                }

                this.featureService = value;
                this.RaisePropertyChanged(nameof(this.FeatureService));
            }
        }

        /// <summary>
        /// Outside modal mode exactly one of the enable and cancel icons is visible; in modal mode
        /// both are hidden and Done shows instead.
        /// </summary>
        public bool AreAllListsInSelectionModeProperty
        {
            get => this.areAllListsInSelectionMode;

            set
            {
                if (this.areAllListsInSelectionMode == value)
                {
                    return;
                }

                this.areAllListsInSelectionMode = value;
                this.RaisePropertyChanged(nameof(this.IsMultiSelectEnableIconVisible));
                this.RaisePropertyChanged(nameof(this.IsMultiSelectCancelIconVisible));
                this.RaisePropertyChanged(nameof(this.ShowDoneButton));
                this.RaisePropertyChanged(nameof(this.ShowLogo));
                this.RaisePropertyChanged(nameof(this.AreAllListsInSelectionModeProperty));
            }
        }

        private bool showMultiSelectOptionsBar;

        public bool ShowMultiSelectOptionsBar
        {
            get => this.showMultiSelectOptionsBar;
            private set
            {
                if (this.showMultiSelectOptionsBar == value)
                {
                    return;
                }

                this.showMultiSelectOptionsBar = value;
                this.RaisePropertyChanged(nameof(this.ShowMultiSelectOptionsBar));
            }
        }

        /// <summary>
        /// Both icon flags are false in modal mode, whatever the selection state.
        /// </summary>
        public bool IsMultiSelectEnableIconVisible => !this.areAllListsInSelectionMode && !this.isModalMode;

        public bool IsMultiSelectCancelIconVisible => this.areAllListsInSelectionMode && !this.isModalMode;

        public bool ShowDoneButton => this.isModalMode;

        /// <summary>
        /// The page model type of the list to show when opened on one list (navigated to with that type); the page selects its tab.
        /// </summary>
        public Type ShownList { get; private set; }

        public bool ShowLogo => !this.isModalMode;

        public CommandEx DoneCommand => new CommandEx(item =>
        {
            // The selection is copied into a new list before multi-select is switched off. The
            // list handed back therefore does not depend on what the service later does with its
            // own selection.
            var models = new List<ModelBase>(this.multiSelectService.SelectedItems);
            this.multiSelectService.SetMultiSelectMode(false, false);
            return this.navigationService.GoBack(models);
        });

        public CommandEx BackCommand => new CommandEx(
            async item =>
            {
                this.multiSelectService.SetMultiSelectMode(false, false);
                // Only the mode-changed handler is detached here; the options-bar handler stays
                // subscribed.
                this.multiSelectService.MultiSelectModeChanged -= this.MultiSelectService_MultiSelectModeChanged;
                await this.GoBack(false);
            });

        public CommandEx CloseMultiSelectViewCommand => new CommandEx(
            item =>
            {
                // Clearing HasActionsToDismiss pairs with OpenMultiSelectViewCommand setting it to
                // true.
                this.navigationService.HasActionsToDismiss = false;
                this.multiSelectService.SetMultiSelectMode(false, true);
                App.Localytics.TagEvent(AnalyticsEventTags.RidesListPage.CancelMultiSelect);
            });

        public CommandEx OpenMultiSelectViewCommand => new CommandEx(
            item =>
            {
                this.navigationService.HasActionsToDismiss = true;
                this.multiSelectService.SetMultiSelectMode(true, true);
                App.Localytics.TagEvent(AnalyticsEventTags.RidesListPage.EnterMultiSelect);
            });

        public CommandEx AddItemsToCollectionCommand => new CommandEx(
            async _ =>
            {
                // The null-conditional on the service means a missing service reads as a null
                // selection and only logs a warning.
                var selectedItems = this.multiSelectService?.SelectedItems;
                if (selectedItems == null)
                {
                    this.Log().Warn("SelectedItems null.");
                    return;
                }

                // The tag is recorded before the collection check, so rejected attempts are
                // counted too.
                App.Localytics.TagEvent(AnalyticsEventTags.RidesListPage.AddToCollection);

                if(selectedItems.OfType<Collection>().Any())
                {
                    // Collections cannot be nested inside other collections
                    await this.dialogService.AlertAsync(StringResources.CannotNestCollectionsText, StringResources.UnableToAddToCollectionText, StringResources.OkString);
                }
                else
                {
                    await this.navigationService.NavigateToModal<AddToCollectionPageModel>(selectedItems);
                }                
            });

        public CommandEx DeleteItemsCommand => new CommandEx(async _ =>
        {
            // With nothing selected, the command just leaves multi-select mode without asking.
            var items = this.multiSelectService?.SelectedItems;
            if (items == null || !items.Any())
            {
                this.CloseMultiSelectViewCommand?.Execute();
                return;
            }

            // The count fills the confirmation text, so three selected items put 3 into the
            // message. If the user declines, the selection and multi-select mode stay as they
            // were.
            var itemsDeleteText = string.Format(StringResources.DeleteMultipleItemsConfirmationText, items.Count());
            var shouldDelete = await this.dialogService.ConfirmAsync(itemsDeleteText, StringResources.DeleteMultipleItemsConfirmationTitleText, StringResources.DeleteText);
            if (shouldDelete)
            {
                this.multiSelectService.Delete();
                this.CloseMultiSelectViewCommand?.Execute();
            }
        });

        public override Task OnNavigatingTo(object parameter)
        {
            // A non-null parameter must be an IEnumerable<ModelBase>. The as-cast gives null for
            // any other type, and the foreach would then throw.
            if (parameter != null)
            {
                this.isModalMode = true;
                this.RaisePropertyChanged(nameof(this.ShowLogo));
                // Multi-select is switched on before items are selected, so that SelectItem runs
                // in that mode.
                this.multiSelectService.SetMultiSelectMode(true, false);
                foreach (var selectedItem in parameter as IEnumerable<ModelBase>)
                {
                    this.multiSelectService.SelectItem(selectedItem);
                }
            }

            return base.OnNavigatingTo(parameter);
        }

        protected override Task OnNavigatedTo(PageModelNavigationEventArgs navEventArgs)
        {
            // Other parameter types leave ShownList unchanged.
            if (navEventArgs.Parameter is Type shownList)
            {
                this.ShownList = shownList;
            }

            return base.OnNavigatedTo(navEventArgs);
        }

        private void MultiSelectService_MultiSelectModeChanged(object sender, bool isInMultiSelect)
        {
            this.AreAllListsInSelectionModeProperty = isInMultiSelect;
            
            // Raised again because the setter returns early when the value is unchanged, so
            // listeners still get a notification on every service event.
            this.RaisePropertyChanged(nameof(this.AreAllListsInSelectionModeProperty));
        }

        private void MultiSelectService_MultiSelectOptionsBarVisibilityChanged(object sender, bool isOptionsBarVisible)
        {
            this.ShowMultiSelectOptionsBar = isOptionsBarVisible;
        }
    }
}
