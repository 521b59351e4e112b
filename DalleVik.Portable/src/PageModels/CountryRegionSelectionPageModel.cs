/*
 * Lets the user pick a country, or a region within one country, from a string-keyed dictionary,
 * and narrows that list as they type. Navigation args fill the selection type, current selection
 * and region country code through SetValues, and those fields then drive Options, the two title
 * texts and the initial SearchResults. Typing sets SearchText, and TextChangedCommand filters
 * Options into SearchResults. Done sends the current selection back to the previous page, Cancel
 * sends back the selection the page opened with, and Back passes no args at all.
 */
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Services;
using DalleVik.Portable.Utilities;
using Splat;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace DalleVik.Portable.PageModels
{
    public class CountryRegionSelectionPageModel : PageModelBase, IEnableLogger
    {
        readonly INavigationService navigationService;

        /// <summary>
        /// Chooses both the list source in Options and the wording of OptionsSearchText and
        /// OptionsTitleText.
        /// </summary>
        CountryRegionSelectionType selectionType;

        string currentSelection;
        /// <summary>
        /// Snapshot of the selection the page was opened with, taken in SetValues; CancelCommand
        /// restores it before returning.
        /// </summary>
        string originalSelection;
        /// <summary>
        /// Key into CountryRegionHelper.Regions for the region list, and also compared with
        /// UnitedStatesKey to choose state or province wording.
        /// </summary>
        string regionCountryCode;

        CommandEx doneCommand;
        CommandEx cancelCommand;
        CommandEx backCommand;

        /// <summary>
        /// Set in OnNavigatingTo when args arrive and never cleared in this class; it decides which
        /// GoBack DoneCommand uses.
        /// </summary>
        bool newNavigation;

        CommandEx textChangedCommand;

        public CountryRegionSelectionPageModel(INavigationService navigationService)
        {
            this.navigationService = navigationService;
            NoResultsText = StringResources.SearchHelpText;
            // At this point selectionType still holds its default value, so this is only a
            // starting list; OnNavigatedTo replaces it once args arrive.
            SearchResults = Options;
        }

        public CommandEx DoneCommand => doneCommand ??
            (doneCommand = new CommandEx(async args =>
            {
                // For new navigation, we lose our original page, so we need to send these arguments to the newly navigated to page
                if (newNavigation)
                {
                    await navigationService.GoBack(new CountryRegionSelectionPageModelArgs
                    {
                        SelectionType = selectionType,
                        CurrentSelection = currentSelection
                    });
                }
                // If the user navigated from the app to this page, we still have the original page
                // We will utilize the GoBack method on the PageModelBase to ensure its handling values for back navigation as added
                // NOTE: The only reason the args is passed at all is so the CountryRegionSelectionWizardViewModel can know what page model
                // is returning, this is needed to know whether or not it should save its current work.
                else
                {
                    await GoBack(new CountryRegionSelectionPageModelArgs
                    {
                        SelectionType = selectionType,
                        CurrentSelection = currentSelection
                    });
                }
            }));

        public CommandEx CancelCommand => cancelCommand ??
            (cancelCommand = new CommandEx(async () =>
            {
                // Overwriting the current value first means the caller gets back the value it sent
                // in, even after SetSelection changed it.
                currentSelection = originalSelection;
                var wizardArgs = new CountryRegionSelectionPageModelArgs
                {
                    SelectionType = selectionType,
                    CurrentSelection = currentSelection
                };

                await GoBack(wizardArgs);
            }));

        public CommandEx BackCommand => backCommand ??
            (backCommand = new CommandEx(async () =>
            {
                // Passes null args, so no selection travels back to the previous page.
                await navigationService.GoBack(null, false);
            }));

        public CommandEx TextChangedCommand => textChangedCommand ??
            (textChangedCommand = new CommandEx(() =>
            {
                // The filter runs synchronously on the current text, so the command hands back an
                // already completed task.
                HandleSearch(SearchText);
                return Task.CompletedTask;
            }));

        string searchText;

        public string SearchText
        {
            get => searchText;
            set
            {
                if (string.Equals(searchText, value, StringComparison.Ordinal))
                {
                    return;
                }
                searchText = value;
                // Only notifies bindings that TextChangedCommand changed; no search runs until
                // that command executes.
                RaisePropertyChanged(nameof(TextChangedCommand));
                RaisePropertyChanged(nameof(SearchText));
            }
        }

        string noResultsText;

        public string NoResultsText
        {
            get => noResultsText;
            set
            {
                if (string.Equals(noResultsText, value, StringComparison.Ordinal))
                {
                    return;
                }
                noResultsText = value;
                RaisePropertyChanged(nameof(NoResultsText));
            }
        }

        Dictionary<string, string> searchResults;

        public Dictionary<string, string> SearchResults
        {
            get => searchResults;
            set
            {
                // Dictionary equality is by reference here, so assigning the same instance again
                // (for example Options twice) raises nothing, while every new filtered dictionary
                // does.
                if (Equals(SearchResults, value))
                {
                    return;
                }

                searchResults = value;
                RaisePropertyChanged(nameof(SearchResults));
            }
        }

        CancellationTokenSource searchCancellationTokenSource = new CancellationTokenSource();

        /// <summary>
        /// A new command is built on every read; it restores the full list and clears the text, and
        /// clearing the text runs no search because the setter only raises notifications.
        /// </summary>
        public CommandEx CancelSearchCommand => new CommandEx(() =>
        {
            SearchResults = Options;
            SearchText = string.Empty;
        });

        /// <summary>
        /// Keeps each option whose key or value contains the query in any casing; for example the
        /// query "ca" keeps a value "Canada" and a key "CA" alike.
        /// </summary>
        Dictionary<string, string> GetSearchResults(string queryString)
        {
            var results = new Dictionary<string, string>();
            foreach (var option in Options)
            {
                if (option.Value.Contains(queryString, StringComparison.InvariantCultureIgnoreCase) || option.Key.Contains(queryString, StringComparison.InvariantCultureIgnoreCase))
                {
                    // Keys come from a dictionary and are unique, so this Add can't hit a
                    // duplicate key.
                    results.Add(option.Key, option.Value);
                }
            }

            return results;
        }

        void HandleSearch(string query)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(query))
                {
                    var results = GetSearchResults(query);
                    SearchResults = results;                    
                }
                else
                {
                    // Empty, null or whitespace-only queries show the whole list instead of
                    // filtering.
                    SearchResults = Options;
                }
            }
            catch (Exception e)
            {
                this.Log().Warn(e, "Unable to get search results, CountryRegionSelectionPageModel.HandleSearch");
                SearchResults = Options;
            }
        }

        public Dictionary<string, string> Options
        {
            get
            {
                switch (selectionType)
                {
                    case CountryRegionSelectionType.Country:
                        return CountryRegionHelper.Countries;
                    case CountryRegionSelectionType.Region:
                        // TryGetValue leaves regions null when the code has no entry, so Options
                        // can return null.
                        CountryRegionHelper.Regions.TryGetValue(regionCountryCode, out var regions);
                        return regions;
                    default:
                        return CountryRegionHelper.Countries;
                }
            }
        }

        public string OptionsSearchText
        {
            get
            {
                switch (selectionType)
                {
                    case CountryRegionSelectionType.Country:
                        return StringResources.CountryRegionSearchPageTitle;
                    case CountryRegionSelectionType.Region:
                        // Compared ignoring case: the United States key gets state wording, and
                        // any other country gets province wording.
                        if (regionCountryCode.Equals(CountryRegionHelper.UnitedStatesKey, StringComparison.InvariantCultureIgnoreCase))
                        {
                            return StringResources.CountryRegionSearchHasStatePageTitle;
                        }
                        else
                        {
                            return StringResources.CountryRegionSearchHasProvincePageTitle;
                        }
                    // The default case here falls back to state search wording, while
                    // OptionsTitleText falls back to AddressPageStateTitle.
                    default:
                        return StringResources.CountryRegionSearchHasStatePageTitle;
                }
            }
        }

        public string OptionsTitleText
        {
            get
            {
                switch (selectionType)
                {
                    case CountryRegionSelectionType.Country:
                        return StringResources.CountryRegionSelectionPageTitle;
                    case CountryRegionSelectionType.Region:
                        if (regionCountryCode.Equals(CountryRegionHelper.UnitedStatesKey, StringComparison.InvariantCultureIgnoreCase))
                        {
                            return StringResources.CountryRegionSelectionHasStatePageTitle;
                        }
                        else
                        {
                            return StringResources.CountryRegionSelectionHasProvincePageTitle;
                        }
                    default:
                        return StringResources.AddressPageStateTitle;
                }
            }
        }

        public void SetSelection(string newSelection)
        {
            // Leaves originalSelection alone, so CancelCommand still restores the value that came
            // in the args.
            currentSelection = newSelection;
        }

        public override async Task OnNavigatingTo(object parameter)
        {
            if (parameter is CountryRegionSelectionPageModelArgs args)
            {
                // newNavigation is set only when the parameter is this args type; other parameters
                // leave every field as it was.
                await SetValues(args);
                newNavigation = true;
            }

            await base.OnNavigatingTo(parameter);
        }

        protected override async Task OnNavigatedTo(PageModelNavigationEventArgs navEventArgs)
        {
            // The parameter must be CountryRegionSelectionPageModelArgs: a null parameter fails on
            // the next line, and any other type fails this cast.
            var args = (CountryRegionSelectionPageModelArgs)navEventArgs.Parameter;

            // The country branch goes through Options, while the region branch reads the region
            // list straight from the args code.
            if (args.SelectionType == CountryRegionSelectionType.Country)
            {
                // We've navigated to the country selection page
                SearchResults = Options;
            }
            else
            {
                // We've navigated to the region selection page
                CountryRegionHelper.Regions.TryGetValue(args.RegionCountryCode, out var regions);
                SearchResults = regions;
            }

            await SetValues(args);
        }

        async Task SetValues(CountryRegionSelectionPageModelArgs args)
        {
            selectionType = args.SelectionType;
            currentSelection = args.CurrentSelection;

            // Snapshot for CancelCommand, taken together with the current value so both start out
            // equal.
            originalSelection = currentSelection;
            regionCountryCode = args.RegionCountryCode;

            // Task.Delay(0) completes at once; it only gives this async method something to await.
            await Task.Delay(0);
        }
    }

    public class CountryRegionSelectionPageModelArgs
    {
        public CountryRegionSelectionType SelectionType { get; set; }
        public string CurrentSelection { get; set; }
        /// <summary>
        /// Only read where the selection type isn't Country: for the region list and for choosing
        /// state or province wording.
        /// </summary>
        public string RegionCountryCode { get; set; }
    }
}
