/*
 * Edits a minimum-rating filter shown as a modal. OnNavigatingTo seeds Rating from an incoming
 * RatingFilter. DoneCommand returns a filter to the opener through PopModal and then tags an
 * analytics event. RemoveRatingCommand returns a disabled filter, and CancelCommand goes back
 * without returning a filter.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalleVik.Portable.Models.Community.Filters;
using DalleVik.Portable.Services;
using Splat;

namespace DalleVik.Portable.PageModels
{
    public class RatingFilterPageModel : PageModelBase
    {
        private readonly INavigationService navigationService;

        private int rating;

        public RatingFilterPageModel(INavigationService navigationService)
        {
            this.navigationService = navigationService;
        }

        public int Rating
        {
            get => rating;
            set
            {
                if (rating == value)
                {
                    return;
                }

                rating = value;
                RaisePropertyChanged(nameof(Rating));
            }
        }

        public CommandEx DoneCommand => new CommandEx(async () =>
        {
            // A rating of zero or less means none was chosen, so a disabled filter is returned;
            // for example, Rating 3 gives RatingFilter(3).
            var filter = Rating > 0 ? new RatingFilter(Rating) : new RatingFilter { IsEnabled = false };

            await navigationService.PopModal(filter, true);
            // Tagged only after the modal has closed, and it records the filter's query string
            // even when the filter is disabled.
            App.Localytics.TagEvent(AnalyticsEventTags.CommunityExplorePage.RatingFilterAdded,
                new Dictionary<string, string> { { "filter value", filter.GetQueryString().ToString() } });
        });

        public CommandEx CancelCommand => new CommandEx(async () =>
        {
            await navigationService.GoBack();
        });

        public CommandEx RemoveRatingCommand => new CommandEx(async () =>
        {
            var filter = new RatingFilter
                { IsEnabled = false };
            await navigationService.PopModal(filter, true);
        });

        public override Task OnNavigatingTo(object parameter)
        {
            if (parameter is RatingFilter filter)
            {
                // A null MinRating becomes 0, which DoneCommand later turns back into a disabled
                // filter.
                Rating = filter.MinRating.GetValueOrDefault();
            }

            return base.OnNavigatingTo(parameter);
        }
    }
}
