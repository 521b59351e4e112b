/*
 * Drives the Activity feed page on top of CommunityFeedPageModelBase. A tapped row leads to the
 * item details page, and an action sheet leads to either the new-post or the create-event modal,
 * each behind a login check. The class also tracks its own lazy-initialization state for
 * ILazyInitializeAsync. On navigation back, the returned parameter decides whether a reported or
 * deleted item is dropped from Items and whether the feed is refreshed; the base class then
 * handles the same parameter. Analytics events are tagged for opening items, entering the tab and
 * tapping create actions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.Pages;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.Favorites;

namespace DalleVik.Portable.PageModels
{
    /// <summary>
    /// Dependencies are handed both to the base constructor and to private fields, so the same
    /// services are shared by both layers.
    /// </summary>
    public class ActivityPageModel : CommunityFeedPageModelBase, ILazyInitializeAsync
    {
        private readonly INavigationService navigationService;
        private readonly IAuthenticationService authService;
        private readonly Acr.UserDialogs.IUserDialogs dialogService;
        private readonly ILocationService locationService;
        private readonly IThreadInvocationHelper threadHelper;
        private CommandEx createEventCommand;
        private CommandEx selectPostTypeCommand;

        public ActivityPageModel(
            ICommunityService communityService,
            INavigationService navigationService,
            INetworkConnectivityService networkConnectivityService,
            IEventHub eventHub,
            IAuthenticationService authService,
            IFavoritesService favoritesService,
            IFeatureService featureService,
            Acr.UserDialogs.IUserDialogs dialogService,
            ILocationService locationService,
            IThreadInvocationHelper threadHelper)
            : base(communityService, networkConnectivityService, eventHub, favoritesService, authService, featureService, locationService)
        {
            this.navigationService = navigationService;
            this.authService = authService;
            this.dialogService = dialogService;
            this.locationService = locationService;
            this.threadHelper = threadHelper;
            
            ((ILazyInitializeAsync)this).LazyInitializeState = LazyInitializeState.Uninitialized;
        }

        /// <summary>
        /// The getter always returns null, so the equality check only returns early for a null
        /// value. Each non-null assignment navigates and tags an event, even for the same item
        /// twice in a row.
        /// </summary>
        public ActivityListItem SelectedItem
        {
            get
            {
                return null;
            }
            set
            {
                if (Equals(SelectedItem, value)) return;
                if (value != null)
                {
                    // Navigation is started without being awaited, so the setter returns at once
                    // and the analytics tag is sent while the page is still opening.
                    TaskExtensions.Forget(this.navigationService.NavigateTo<ActivityItemDetailsPageModel>(new Models.ActivityItemDetailsPageModelArguments(value, null)));
                    App.Localytics.TagEvent(AnalyticsEventTags.CommunityList.OpenItem, new Dictionary<string, string> { { "content type", value.EntityType.ToString() } });
                }

                RaisePropertyChanged(nameof(SelectedItem));
            }
        }

        /// <summary>
        /// The command is built on first access and cached in its field, so every binding shares
        /// one instance.
        /// </summary>
        public CommandEx SelectPostTypeCommand =>
            this.selectPostTypeCommand ?? (this.selectPostTypeCommand = new CommandEx(async () => {
                string selectedPostType = await this.dialogService.ActionSheetAsync(
                    StringResources.NewPostActivityFeed,
                    StringResources.CancelText,
                    null,
                    null,
                    StringResources.CommunityPreviewPostPostOption,
                    StringResources.ActivityPagePostTypeEvent);

                // Cancel, or any result matching neither option, runs neither command.
                if (selectedPostType == StringResources.CommunityPreviewPostPostOption)
                {
                    this.CreateCommunityPostCommand.Execute(null);
                }

                if (selectedPostType == StringResources.ActivityPagePostTypeEvent)
                {
                    this.CreateEventCommand.Execute(null);
                }
            }));


        /// <summary>
        /// Cached like SelectPostTypeCommand. If EnsureLoggedIn returns false, nothing further
        /// happens.
        /// </summary>
        public CommandEx CreateEventCommand => 
            this.createEventCommand ?? (this.createEventCommand = new CommandEx(async () => {
                if (await this.authService.EnsureLoggedIn(StringResources.GuestLogInToCreateEvents))
                {
                    // The navigation task is started first and awaited after tagging, so the
                    // analytics event is tagged before the modal finishes opening.
                    Task loadingEvents = this.navigationService.NavigateToModal<CreateEventInfoPageModel>();

                    App.Localytics.TagEvent(AnalyticsEventTags.CommunityList.TapCreateEvent);

                    await loadingEvents;
                }
            }));

        private LazyInitializeState lazyInitializeState;

        /// <summary>
        /// Change notifications use the fully qualified interface member names, because both
        /// members are explicit implementations. Setting the same value again raises nothing.
        /// </summary>
        LazyInitializeState ILazyInitializeAsync.LazyInitializeState
        {
            get => this.lazyInitializeState;
            set
            {
                if (this.lazyInitializeState == value)
                {
                    return;
                }

                this.lazyInitializeState = value;
                this.RaisePropertyChanged("DalleVik.Portable.ILazyInitializeAsync.IsLoaded");
                this.RaisePropertyChanged("DalleVik.Portable.ILazyInitializeAsync.LazyInitializeState");
            }
        }

        /// <summary>
        /// Only states other than Uninitialized and Initializing count as loaded.
        /// </summary>
        bool ILazyInitializeAsync.IsLoaded => (this.lazyInitializeState != LazyInitializeState.Uninitialized) &&
                                              (this.lazyInitializeState != LazyInitializeState.Initializing);

        int ILazyInitializeAsync.LoadPriority => 0;

        /// <summary>
        /// Completes synchronously with true. It sets IsRefreshing only when Items is null or
        /// empty, so an already filled list is not marked as refreshing again.
        /// </summary>
        public Task<bool> InitializeAsync()
        {
            if (this.Items == null || this.Items.Count == 0)
            {
                IsRefreshing = true;
            }

            App.Localytics.TagEvent(AnalyticsEventTags.CommunityNav.NavigateCommunityTab, new Dictionary<string, string>
            {
                { "tab name", "Activity" },
            });

            return Task.FromResult(true);
        }

        public override async Task OnNavigatingBackTo(object parameter)
        {
            // A null parameter, or any type other than the two handled here, goes straight to the
            // base call at the end.
            switch (parameter)
            {
                case null:
                    await Task.CompletedTask;
                    break;
                case ActivityFeedLoadManager loadManager:
                    switch (loadManager.Param)
                    {
                        // A reported post is removed from Items by matching its Guid to
                        // CommunityItemId; no match leaves the list unchanged. The reload handling
                        // below runs for every load manager, whatever its Param.
                        case PostReportedResult reportedPost:
                            ActivityListItem itemToDelete = Items.FirstOrDefault(i => i.Guid == reportedPost.CommunityItemId);
                            if (itemToDelete != null)
                            {
                                this.Items.Remove(itemToDelete);
                            }

                            break;
                    }

                    // The reload is marshalled to the main thread and awaited there before the
                    // base handling runs.
                    await this.threadHelper.InvokeOnMainThreadAsync(
                        async () => { await this.ProcessLoadHandling(loadManager.ReloadType); });
                    break;
                case PostDeletedResult deletedPost:
                    ActivityListItem deletedActivity = Items.FirstOrDefault(i => i.Guid == deletedPost.CommunityItemId);
                    if (deletedActivity != null)
                    {
                        this.Items.Remove(deletedActivity);
                    }

                    break;
            }

            // Runs after every case, so the base class always sees the parameter after any local
            // removal or reload.
            await base.OnNavigatingBackTo(parameter);
        }

        /// <summary>
        /// Unlike the other two commands, a new CommandEx is created on every access. The analytics
        /// tag is sent only after the modal navigation completes.
        /// </summary>
        public CommandEx CreateCommunityPostCommand => new CommandEx(
            async () => {
                if (await authService.EnsureLoggedIn(StringResources.ActivityPageLoginToCreatePost))
                {
                    await this.navigationService.NavigateToModal<NewPostPageModel>();
                    App.Localytics.TagEvent(AnalyticsEventTags.CommunityList.TapNewPost);
                }
            });

        private async Task ProcessLoadHandling(ActivityFeedReloadType reloadType)
        {
            // Only Reload does any work, awaiting the refresh command. Default, GoToPost and any
            // other value leave the feed as it is.
            switch (reloadType)
            {
                case ActivityFeedReloadType.Default:
                    break;
                case ActivityFeedReloadType.Reload:
                    await this.RefreshActivitiesCommand.ExecuteAsync(null);
                    break;
                case ActivityFeedReloadType.GoToPost:
                    break;
                default:
                    await Task.CompletedTask;
                    break;
            }
        }
    }
}
