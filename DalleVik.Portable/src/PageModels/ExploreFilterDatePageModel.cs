/*
 * Edits the explore page's date filter, which is either a custom start and end range or a
 * this-week or this-month preset, with AppliedFilter recording which one. Setting a date to a
 * value switches the filter to FromTo and clears the preset flags. A preset command first calls
 * ResetFilter, which clears both dates and both flags, and only then sets its own flag.
 * OnNavigatingTo rebuilds this state from an incoming DateFilter. DoneCommand returns a new
 * DateFilter built from the current dates and type through PopModal, then logs an analytics event.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PropertyChanged;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Community.Filters;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.PageModels
{
    public class ExploreFilterDatePageModel : PageModelBase
    {
        private readonly INavigationService navigationService;
        private DateTime? startDate;
        private DateTime? endDate;
        private DateType appliedFilter;

        public ExploreFilterDatePageModel(INavigationService navigationService)
        {
            this.navigationService = navigationService;
        }

        public string TodayToDate => StringResources.ExploreFilterDateTodayToDate;

        public bool ThisMonthSelected { get; set; }

        public bool ThisWeekSelected { get; set; }

        /// <summary>
        /// Both widths come from GetDateWidth and are raised from the date setters, because nothing
        /// else signals that they changed.
        /// </summary>
        public int StartDateWidth => GetDateWidth(StartDate);

        public int EndDateWidth => GetDateWidth(EndDate);

        public DateTime? StartDate
        {
            get => startDate;
            set
            {
                // Compares the values as objects, so two nulls or two equal dates return early and
                // raise nothing.
                if (DateTime.Equals(StartDate, value))
                {
                    return;
                }

                startDate = value;

                // Only a non-null date switches to FromTo. Clearing a date, as ResetAll does,
                // leaves AppliedFilter as it is.
                if (startDate.HasValue)
                {
                    ResetFilter(DateType.FromTo);
                }

                RaisePropertyChanged("StartDateWidth");
                RaisePropertyChanged();
            }
        }

        public DateTime? EndDate
        {
            get => endDate;
            set
            {
                if (DateTime.Equals(EndDate, value))
                {
                    return;
                }

                endDate = value;

                if (endDate.HasValue)
                {
                    ResetFilter(DateType.FromTo);
                }

                RaisePropertyChanged("EndDateWidth");
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// ResetFilter clears both preset flags, so this flag must be set after it or it would be
        /// wiped.
        /// </summary>
        public CommandEx ThisWeekSelectedCommand => new CommandEx(() =>
        {
            ResetFilter(DateType.ThisWeek);
            ThisWeekSelected = true;
        });

        public CommandEx ThisMonthSelectedCommand => new CommandEx(() =>
        {
            ResetFilter(DateType.ThisMonth);
            ThisMonthSelected = true;
        });

        /// <summary>
        /// The argument is passed through untyped, and ResetFilter ignores anything that is not a
        /// DateType.
        /// </summary>
        public CommandEx ResetFilterCommand => new CommandEx(args => ResetFilter(args));

        public CommandEx DoneCommand => new CommandEx(async () =>
        {
            var result = new DateFilter(StartDate, EndDate, AppliedFilter);

            // The modal is closed with the result before the analytics event is tagged.
            await navigationService.PopModal(result, animate: true);

            var queryParameters = new Dictionary<string, string> { { "filter value", result.GetQueryString().ToString() } };
            App.Localytics.TagEvent(AnalyticsEventTags.CommunityExplorePage.DateFilterAdded, queryParameters);
        });

        public CommandEx CancelCommand => new CommandEx(async () =>
        {
            await navigationService.GoBack(null);
        });

        /// <summary>
        /// Read fresh on each access, so it follows the clock rather than the moment the page
        /// opened.
        /// </summary>
        public DateTime Today => DateTime.Now;

        public DateType AppliedFilter
        {
            get => appliedFilter;
            private set
            {
                if (appliedFilter == value)
                {
                    return;
                }

                appliedFilter = value;

                // The command properties build a new instance on every read, so raising their
                // names makes bindings fetch fresh commands.
                RaisePropertyChanged("ThisWeekSelectedCommand");
                RaisePropertyChanged("ThisMonthSelectedCommand");
                RaisePropertyChanged("ResetFilterCommand");
                RaisePropertyChanged();
            }
        }

        public override Task OnNavigatingTo(object parameter)
        {
            // A null parameter starts from a cleared filter. Any parameter that is not a
            // DateFilter leaves the current state untouched.
            switch (parameter)
            {
                case null:
                    {
                        ResetFilter(DateType.None);
                        break;
                    }

                case DateFilter dateFilter:
                    {
                        switch (dateFilter.AppliedFilter)
                        {
                            // Each non-null date goes through its setter, which also sets
                            // AppliedFilter to FromTo. If both dates are null, the applied type is
                            // not changed here.
                            case DateType.FromTo:
                                {
                                    StartDate = StartDate = dateFilter.From;
                                    EndDate = dateFilter.To;
                                    break;
                                }

                            case DateType.ThisWeek:
                                {
                                    // Presets go through the same commands the buttons use, so the
                                    // reset-then-flag order is kept.
                                    ThisWeekSelectedCommand.Execute(null);
                                    break;
                                }

                            case DateType.ThisMonth:
                                {
                                    ThisMonthSelectedCommand.Execute(null);
                                    break;
                                }

                            default:
                                {
                                    ResetFilter(DateType.None);
                                    break;
                                }
                        }

                        break;
                    }
            }

            return Task.CompletedTask;
        }

        protected void ResetFilter(object args)
        {
            // Only a boxed DateType passes this check; a null, an int or a string argument returns
            // without any change.
            if (args == null || args.GetType() != typeof(DateType))
            {
                return;
            }

            AppliedFilter = (DateType)args;

            // Every case except FromTo clears both dates and both flags. FromTo keeps the dates
            // just set and clears only the preset flags.
            switch (AppliedFilter)
            {
                case DateType.None:
                    {
                        ResetAll();
                        break;
                    }

                case DateType.ThisWeek:
                case DateType.ThisMonth:
                    {
                        ResetAll();
                        break;
                    }

                case DateType.FromTo:
                    {
                        ResetMonthAndWeek();
                        break;
                    }

                default:
                    {
                        ResetAll();
                        break;
                    }
            }
        }

        private int GetDateWidth(DateTime? dateTime)
        {
            // There are three widths: 80 with no date, 100 for a date in the current year and 135
            // for any other year, so a date from last year gets 135.
            if (!dateTime.HasValue)
            {
                return 80;
            }

            if (dateTime.Value.Year == DateTime.Now.Year)
            {
                return 100;
            }

            return 135;
        }

        private void ResetAll()
        {
            ThisMonthSelected = false;
            ThisWeekSelected = false;
            StartDate = null;
            EndDate = null;
        }

        private void ResetMonthAndWeek()
        {
            ThisMonthSelected = false;
            ThisWeekSelected = false;
        }
    }
}
