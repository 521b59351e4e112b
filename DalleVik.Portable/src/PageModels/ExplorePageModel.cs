/*
 * Backs the explore landing page. It tracks network access from NetworkChangedMessage events,
 * opens the results page for a tapped category and drives the static filter flags on
 * CommunityFeedPageModelBase. Appearing sets ResetFiltersOnDisappearing to true, and choosing a
 * category sets it to false just before navigating. Disappearing calls ManagePersistedFilters.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Units;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.PageModels
{
    using PropertyChanged;

    public class ExplorePageModel : PageModelBase
    {
        private readonly IEventHub eventHub;
        public readonly INavigationService NavigationService;
        /// <summary>
        /// Starts true, so the page counts as connected until the first network message arrives.
        /// </summary>
        private bool hasConnectivity = true;

        public ExplorePageModel(
            INavigationService navigationService,
            IEventHub eventHub)
        {
            this.NavigationService = navigationService;
            this.eventHub = eventHub;

            // Subscribed once, in the constructor. Each message sets HasConnectivity from
            // CanMakeNetworkCall on the new access, and the setter raises only on a real change.
            this.eventHub.Subscribe<NetworkChangedMessage>(msg => this.HasConnectivity = msg.NewAccess.CanMakeNetworkCall());
        }

        public bool HasConnectivity
        {
            get => hasConnectivity;
            set
            {
                if (hasConnectivity == value)
                {
                    return;
                }

                hasConnectivity = value;
                RaisePropertyChanged();
            }
        }

        public CommandEx PageOnAppearing => new CommandEx(async () =>
        {
            await RefreshActivities();
        });

        public CommandEx FilterResults => new CommandEx(async param =>
        {
            // Cleared before NavigateTo, and OnAppearing sets it back to true when this page shows
            // again.
            CommunityFeedPageModelBase.ResetFiltersOnDisappearing = false;
            // This is an unboxing cast, so param must be an ExploreType; anything else throws
            // InvalidCastException.
            var exploreType = (ExploreType)param;
            await NavigationService.NavigateTo<ExploreResultsPageModel>(exploreType);
            var queryParameters = new Dictionary<string, string> { { "category selected", exploreType.ToString() } };
            App.Localytics.TagEvent(AnalyticsEventTags.CommunityExplorePage.TapCategory, queryParameters);
        });

        public override Task OnAppearing()
        {
            CommunityFeedPageModelBase.ResetFiltersOnDisappearing = true;

            return base.OnAppearing();
        }

        public override Task OnDisappearing()
        {
            CommunityFeedPageModelBase.ManagePersistedFilters();
            return base.OnDisappearing();
        }

        private Task RefreshActivities()
        {
            return Task.CompletedTask;
        }
    }
}
