/*
 * Offers the filters that apply to one explore category and opens the editor for whichever filter
 * is tapped. OnNavigatingTo accepts an ExploreType, and SetupFilters adds the matching filter
 * objects to FilterChoices. ItemTappedCommand then switches on the tapped item's runtime type to
 * choose the page model to navigate to. DoneCommand closes the modal without passing a result.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using PropertyChanged;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Community.Filters;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.PageModels
{
    using LocationFilter = DalleVik.Portable.Models.Community.Filters.LocationFilter;

    public class ExploreFiltersPageModel : PageModelBase
    {
        private readonly INavigationService navigationService;
        private ObservableCollection<IExploreFilter> filterChoices = new ObservableCollection<IExploreFilter>();

        public ExploreFiltersPageModel(INavigationService navigationService)
        {
            this.navigationService = navigationService;
        }

        public CommandEx DoneCommand => new CommandEx(async () =>
        {
            // PopModal is called without a result here, unlike the date and length editors, which
            // pass their filter back.
            await navigationService.PopModal(animate: true);
        });

        /// <summary>
        /// The match is on type only: the tapped instance is not handed to the editor page, and
        /// unmatched types do nothing.
        /// </summary>
        public CommandEx ItemTappedCommand => new CommandEx(parameter =>
        {
            switch (parameter)
            {
                case DateFilter _:
                    {
                        navigationService.NavigateTo<ExploreFilterDatePageModel>();
                        break;
                    }

                case LengthFilter _:
                    {
                        navigationService.NavigateTo<ExploreLengthFilterPageModel>();
                        break;
                    }

                case LocationFilter _:
                    {
                        navigationService.NavigateTo<LocationFilterPageModel>();
                        break;
                    }

                case RatingFilter _:
                    {
                        navigationService.NavigateTo<RatingFilterPageModel>();
                        break;
                    }
            }
        });

        public ObservableCollection<IExploreFilter> FilterChoices
        {
            get => filterChoices;
            private set
            {
                // ObservableCollection uses reference equality here, so a different collection
                // with the same items still replaces the field and raises.
                if (Equals(FilterChoices, value))
                {
                    return;
                }

                filterChoices = value;
                RaisePropertyChanged();
            }
        }

        public override Task OnNavigatingTo(object parameter)
        {
            // Any parameter other than an ExploreType leaves FilterChoices as it is.
            if (parameter is ExploreType exploreType)
            {
                SetupFilters(exploreType);
            }

            return Task.CompletedTask;
        }

        private void SetupFilters(ExploreType exploreType)
        {
            // Events get date, location and length; Rides get rating, location and length; Places
            // get rating and location. Any other value adds nothing, and items are appended to the
            // current collection in the order shown.
            switch (exploreType)
            {
                case ExploreType.Events:
                    {
                        FilterChoices.Add(new DateFilter());
                        FilterChoices.Add(new LocationFilter());
                        FilterChoices.Add(new LengthFilter());
                        break;
                    }

                case ExploreType.Rides:
                    {
                        FilterChoices.Add(new RatingFilter());
                        FilterChoices.Add(new LocationFilter());
                        FilterChoices.Add(new LengthFilter());
                        break;
                    }

                case ExploreType.Places:
                    {
                        FilterChoices.Add(new RatingFilter());
                        FilterChoices.Add(new LocationFilter());
                        break;
                    }
            }
        }
    }
}
