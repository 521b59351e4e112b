/*
 * Backs a modal page that lists the user's shares, newest first, with hidden ones left out. Each
 * navigation to the page reloads the list from the share service with forced update. Stopping a
 * share asks for confirmation, deletes it and reloads the list. Tapping a share selects it on the
 * main map through the map controller, then closes the modal. Both the stop and tap actions tag
 * analytics with the type of the share's first item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using LocalyticsXamarin.Forms;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Controllers;
using DalleVik.Portable.Converters;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.Events;
using DalleVik.Portable.Services.Share;

namespace DalleVik.Portable.PageModels
{
    public class SharePageModel : PageModelBase
    {
        #region Fields

        /// <summary>
        /// Used outside binding to get the overlay type name that decides how a share is shown on
        /// the map.
        /// </summary>
        private readonly ShareToOverlayNameConverter shareToOverlayNameConverter;
        private readonly IExternalShareService shareService;
        private readonly IUserDialogs dialogService;
        private readonly IEventHub eventHub;
        private readonly IEntityTypeProcessorService entityProcessorService;
        private readonly INavigationService navigationService;
        private readonly IEventService eventService;
        private readonly IMainMapController mapController;
        private CommandEx backCommand;
        private CommandEx stopSharingCommand;
        private ObservableCollectionEx<Share> sharedItems;

        #endregion

        #region Constructors

        public SharePageModel(IExternalShareService shareService, IUserDialogs dialogService, IEventHub eventHub, IEntityTypeProcessorService processorService, INavigationService navigationService, IEventService eventService, IMainMapController mapController)
        {
            this.shareService = shareService;
            this.dialogService = dialogService;
            this.eventHub = eventHub;
            this.entityProcessorService = processorService;
            this.navigationService = navigationService;
            this.eventService = eventService;
            this.mapController = mapController;

            this.shareToOverlayNameConverter = new ShareToOverlayNameConverter();

            this.SharedItems = new ObservableCollectionEx<Share>();
        }

        #endregion

        #region Properties

        /// <summary>
        /// The null-conditional makes this false, not true, when SharedItems is null: null == 0 is
        /// false.
        /// </summary>
        public bool HasNoItems => this.SharedItems?.Count == 0;

        public ObservableCollectionEx<Share> SharedItems
        {
            get { return this.sharedItems; }
            private set
            {
                // Skips the notifications when the same collection is assigned again.
                if (Equals(this.SharedItems, value))
                {
                    return;
                }

                this.sharedItems = value;

                this.RaisePropertyChanged(nameof(this.HasNoItems));
                this.RaisePropertyChanged(nameof(this.SharedItems));
            }
        }

        #region Commands

        /// <summary>
        /// Built on first access and cached, so bindings get the same command instance each time.
        /// </summary>
        public CommandEx BackCommand => this.backCommand ?? (this.backCommand = new CommandEx(async () =>
        {
            await this.navigationService.PopModal().ConfigureAwait(true);
        }));

        public CommandEx StopSharingCommand => this.stopSharingCommand ?? (this.stopSharingCommand = new CommandEx(async share =>
        {
            // A parameter that is not a Share makes the command do nothing.
            if (share is Share itemToDelete)
            {
                var stopSharing = await this.dialogService.ConfirmAsync(StringResources.StopSharingPopupBodyText, StringResources.StopSharingPopupTitleText, StringResources.StopSharingText, StringResources.CancelText).ConfigureAwait(true);

                if (stopSharing)
                {
                    await this.shareService.Delete(itemToDelete).ConfigureAwait(true);
                    // The content type is the first item's type, or null when the share has no
                    // items.
                    App.Localytics.TagEvent(AnalyticsEventTags.SharePage.StopSharing, new Dictionary<string, string> { { "content type", itemToDelete.Items?.FirstOrDefault()?.Type.ToString() } });
                }

                // The list is reloaded whether or not the user confirmed the deletion.
                await this.UpdateSharedItemsList();
            }
        }));

        #endregion // Commands

        #endregion // Properties

        #region Methods

        /// <summary>
        /// Does nothing for a null share. Otherwise it tags analytics, selects the first item on
        /// the map and closes the modal. The modal closes even when the share has no items, in
        /// which case nothing is selected.
        /// </summary>
        public async Task ShowShareOnMap(Share share)
        {
            if (share != null)
            {
                App.Localytics.TagEvent(AnalyticsEventTags.SharePage.TappedItem, new Dictionary<string, string> { { "content type", share?.Items?.FirstOrDefault()?.Type.ToString() } });
                var shareItem = share.Items?.FirstOrDefault();
                if (shareItem != null)
                {
                    var shareItemTypeName = (string)this.shareToOverlayNameConverter.Convert(share, null, null, null);

                    // Events take their own path: the event and its content are fetched by the
                    // item id, and both are passed to the map controller.
                    if (shareItemTypeName == typeof(Event).Name)
                    {
                        var eventItem = await eventService.GetEvent(shareItem.Id);
                        var eventItemContents = await eventService.GetEventContent(eventItem);

                        await this.mapController.SelectOnMap(eventItem, eventItemContents);
                    }
                    else
                    {
                        // Other types are mapped to a drawer type from the item type and selected
                        // by id and overlay name.
                        var mapDrawerType = this.entityProcessorService.GetMapDrawerType(shareItem.Type);

                        await this.mapController.SelectOnMap(mapDrawerType, new ShowNavigationDrawerArguments(shareItem.Id), shareItem.Id.ToString(), shareItemTypeName, true, false);
                    }
                }

                await this.navigationService.PopModal();
            }
        }

        /// <summary>
        /// The list is fetched again on every navigation to the page.
        /// </summary>
        public override async Task OnNavigatingTo(object parameter)
        {
            await UpdateSharedItemsList();
        }

        private async Task UpdateSharedItemsList()
        {
            // forceUpdate: true asks the service to refresh rather than reuse what it already
            // holds.
            var items = await this.shareService.GetAll(forceUpdate: true).ConfigureAwait(true);
            // A null result keeps the current list on screen.
            if (items != null)
            {
                // For example, shares changed at 10:00, 12:00 (hidden) and 11:00 give [10:00? no]
                // the list 11:00, 10:00.
                var filteredItems = items?.Where(share => !share.IsHidden)?
                    .OrderByDescending(x => x.LastModifiedDate)
                    .ToList();

                // Set refills the existing collection and does not replace it, so the setter does
                // not fire; hence the two explicit change notifications that follow.
                this.SharedItems.Set(filteredItems);
                RaisePropertyChanged(nameof(this.SharedItems));
                RaisePropertyChanged(nameof(this.HasNoItems));
            }
        }

        #endregion
    }
}
