/*
 * Edits a length range on a slider whose units and limits depend on whether the user has metric
 * units turned on. OnNavigatingTo loads the user first, because UseMetricUnits, the slider limits
 * and every conversion read it. It then turns an incoming LengthFilter's meter bounds into
 * kilometers or miles clamped to the slider, or resets to the full range. DoneCommand converts
 * back to meters, treating a value at either slider end as no bound. It returns the filter through
 * PopModal before tagging an analytics event.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PropertyChanged;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Community.Filters;
using DalleVik.Portable.Models.Units;
using DalleVik.Portable.Services;
using DalleVik.Portable.Storage;

namespace DalleVik.Portable.PageModels
{
    public partial class ExploreLengthFilterPageModel : PageModelBase
    {
        private readonly ISingletonRepository<User> userRepository;
        private readonly INavigationService navigationService;
        private double maxValue;
        private double minValue;
        private User user;

        public ExploreLengthFilterPageModel(ISingletonRepository<User> userRepository, INavigationService navigationService)
        {
            this.userRepository = userRepository;
            this.navigationService = navigationService;
        }

        /// <summary>
        /// Changing the user changes the units, so every property derived from them is raised.
        /// </summary>
        public User User
        {
            get => user;
            private set
            {
                if (Equals(User, value))
                {
                    return;
                }

                user = value;

                RaisePropertyChanged("UseMetricUnits");
                RaisePropertyChanged("SliderMax");
                RaisePropertyChanged("MaxValue");
                RaisePropertyChanged("RangeValues");
                RaisePropertyChanged("MaxValueInMeters");
                RaisePropertyChanged("ResetFilterCommand");
                RaisePropertyChanged("SliderMin");
                RaisePropertyChanged("MinValue");
                RaisePropertyChanged("MinValueInMeters");
                RaisePropertyChanged("MinWithMeasure");
                RaisePropertyChanged();
            }
        }

        public double MaxValue
        {
            get
            {
                // Zero means unset: the first read fills the field from SliderMax and keeps it, so
                // a later change of user does not move it. Setting 0 reads back as SliderMax.
                if (maxValue != 0)
                {
                    return maxValue;
                }

                maxValue = SliderMax;
                return maxValue;
            }

            set
            {
                if (maxValue == value)
                {
                    return;
                }

                maxValue = value;
                RaisePropertyChanged("RangeValues");
                RaisePropertyChanged("MaxValueInMeters");
                RaisePropertyChanged();
            }
        }

        public double MinValue
        {
            get
            {
                // Uses the same lazy fill from SliderMin, so a stored 0 is never returned.
                if (minValue != 0)
                {
                    return minValue;
                }

                minValue = SliderMin;
                return minValue;
            }

            set
            {
                if (minValue == value)
                {
                    return;
                }

                minValue = value;
                RaisePropertyChanged("RangeValues");
                RaisePropertyChanged("MinValueInMeters");
                RaisePropertyChanged();
            }
        }

        public CommandEx DoneCommand => new CommandEx(async () =>
        {
            LengthFilter result;

            // Both values sitting at their slider limits means no range at all, which is sent as a
            // disabled filter.
            if (MaxValueInMeters == null && MinValueInMeters == null)
            {
                result = new LengthFilter
                {
                    IsEnabled = false
                };
            }
            else
            {
                result = new LengthFilter(MaxValueInMeters, MinValueInMeters);
            }

            await navigationService.PopModal(result, animate: true);

            var queryParameters = new Dictionary<string, string> { { "filter value", result.GetQueryString().ToString() } };
            App.Localytics.TagEvent(AnalyticsEventTags.CommunityExplorePage.RideLengthFilterAdded, queryParameters);
        });

        public CommandEx CancelCommand => new CommandEx(async () =>
        {
            await navigationService.GoBack(null);
        });

        /// <summary>
        /// Moving both values to the slider ends makes both meter bounds null, and DoneCommand
        /// reads that as no filter.
        /// </summary>
        public CommandEx ResetFilterCommand => new CommandEx(() =>
        {
            MinValue = SliderMin;
            MaxValue = SliderMax;
        });

        /// <summary>
        /// Without a loaded user this is false, so the imperial limits apply.
        /// </summary>
        public bool UseMetricUnits => User != null && user.UseMetricUnits;

        public override async Task OnNavigatingTo(object parameter)
        {
            // This must run before everything below, since the conversions and the clamping read
            // the units from the user.
            User = await userRepository.Get();

            if (parameter is LengthFilter lengthFilter)
            {
                if (lengthFilter.Min != null)
                {
                    MinValue = UseMetricUnits 
                        ? Distance.InMeters(lengthFilter.Min.Value).Kilometers 
                        : Distance.InMeters(lengthFilter.Min.Value).Miles;

                    // Clamps into the slider range. In metric, a stored minimum that converts to
                    // 10 is raised to 40, and DoneCommand then reports no lower bound.
                    if (MinValue < SliderMin)
                    {
                        MinValue = SliderMin;
                    }
                }
                else
                {
                    MinValue = SliderMin;
                }

                if (lengthFilter.Max != null)
                {
                    MaxValue = UseMetricUnits 
                        ? Distance.InMeters(lengthFilter.Max.Value).Kilometers 
                        : Distance.InMeters(lengthFilter.Max.Value).Miles;

                    if (MaxValue > SliderMax)
                    {
                        MaxValue = SliderMax;
                    }
                }
                else
                {
                    MaxValue = SliderMax;
                }
            }
            else
            {
                // With no incoming filter, both values go to the slider ends.
                ResetFilterCommand.Execute(null);
            }
        }

        protected override Task OnNavigatingFrom(PageModelNavigationMode navMode)
        {
            return base.OnNavigatingFrom(navMode);
        }

        /// <summary>
        /// Metric gives 1609 at the top and imperial gives 1000, in the same kilometer or mile
        /// units that OnNavigatingTo converts into.
        /// </summary>
        public double SliderMax => UseMetricUnits ? 1609 : 1000;

        public double SliderMin => UseMetricUnits ? 40 : 25;

        /// <summary>
        /// The tuples let a single binding get the values and the unit choice together.
        /// </summary>
        public (double, bool) MinWithMeasure => (SliderMin, UseMetricUnits);

        public (double, double, bool) RangeValues => (MinValue, MaxValue, UseMetricUnits);

        /// <summary>
        /// A bound at the slider's end is no bound.
        /// </summary>
        public double? MaxValueInMeters => MaxValue >= SliderMax ? (double?)null : InMeters(MaxValue);

        /// <summary>
        /// Mirrors the maximum: in metric, a MinValue of 40 gives null and 41 gives a meter value.
        /// </summary>
        public double? MinValueInMeters => MinValue <= SliderMin ? (double?)null : InMeters(MinValue);

        /// <summary>
        /// Reads the value as kilometers or statute miles according to the setting and returns it
        /// in meters.
        /// </summary>
        private double InMeters(double value) => (UseMetricUnits ? Distance.InKilometers(value) : Distance.InStatuteMiles(value)).Meters;
    }
}
