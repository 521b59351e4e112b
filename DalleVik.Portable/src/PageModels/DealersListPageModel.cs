/*
 * Drives a dealer list screen: each time the page is shown it checks that location services are on
 * and that a non-zero position is known, and on forward navigation it also checks that the host of
 * AppConfig.YelpApiBaseUrl answers within three seconds. PopulateDealersList then builds a fixed
 * set of dealers, wraps each in a DealerViewModel carrying the user's position, sorts them by
 * distance and publishes them as a Dealers group beside a Preferred Dealers group. DealerGroupings
 * combines both groups for binding, and ShowDealerRecordCommand opens a tapped dealer's detail
 * page.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using DalleVik.Portable.Storage;
using Splat;
using TinyIoC;
using XLabs.Platform.Services;

namespace DalleVik.Portable.PageModels
{
    public class DealersListPageModel : PageModelBase, IEnableLogger
    {
        /// <summary>
        /// The position (0, 0) is taken to mean that no real fix is available; OnNavigatedTo
        /// compares the service's location against it.
        /// </summary>
        readonly GeoCoordinate zeroLocation = new GeoCoordinate(0, 0);
        readonly ILocationService locationService;
        /// <summary>
        /// Replaced with a new collection on every call of PopulateDealersList.
        /// </summary>
        ObservableCollection<Dealer> localDealers = null;
        ConfigurationRepository configRepo;
        DealerService dealerServiceClient;
        INetwork network;
        CommandEx showDealerRecordCommand;
        UserRepository userRepository;
        ILoginUIService loginService;
        Position currentLocation;
        /// <summary>
        /// The two groups behind DealerGroupings; each setter raises DealerGroupings before its own
        /// name, since that property is rebuilt from both.
        /// </summary>
        DealerGroup dealers;
        DealerGroup preferredDealers;

        public DealersListPageModel(ConfigurationRepository configRepo,
            ILocationService locationService, 
            INetwork network,
            UserRepository userRepository,
            ILoginUIService loginService)
        {
            this.configRepo = configRepo;
            this.locationService = locationService;
            this.network = network;
            this.userRepository = userRepository;
            this.loginService = loginService;
            // The property name goes into the base class's UnitDependentProperties list as a plain
            // string, so renaming DealerGroupings will not update this entry.
            UnitDependentProperties.Add("DealerGroupings");
        }                

        public Position CurrentLocation
        {
            get
            {
                return this.currentLocation;
            }
            private set
            {
                if (this.currentLocation == value)
                    return;
                this.currentLocation = value;
                this.RaisePropertyChanged(() => this.CurrentLocation);
            }
        }

        /// <summary>
        /// Gets all the dealers groups.
        /// </summary>
        /// <value>The dealer groupings.</value>
        public IEnumerable DealerGroupings
        {
            get
            {
                // A new array is built on every read: preferred group first, then all dealers,
                // with a null group left out, so a binding sees zero, one or two groups.
                var groups = new List<DealerGroup>();
                if (this.PreferredDealers != null)
                {
                    // Marking happens as a side effect of each read and touches only the preferred
                    // group's own DealerViewModel objects; entries in Dealers are separate
                    // instances and stay unflagged even for the same dealer.
                    groups.Add(SetPreferredStatus(this.PreferredDealers));
                }
                if (this.Dealers != null)
                {
                    groups.Add(this.Dealers);
                }
                return groups.ToArray();
            }
        }

        /// <summary>
        /// Gets or sets the dealers.
        /// </summary>
        /// <value>The dealers.</value>
        public DealerGroup Dealers
        {
            get
            {
                return this.dealers;
            }
            set
            {
                if (this.dealers == value)
                    return;
                this.dealers = value;
                this.RaisePropertyChanged(() => this.DealerGroupings);
                this.RaisePropertyChanged(() => this.Dealers);
            }
        }

        /// <summary>
        /// Gets or sets the preferred dealers.
        /// </summary>
        /// <value>The preferred dealers.</value>
        public DealerGroup PreferredDealers
        {
            get
            {
                return this.preferredDealers;
            }
            set
            {
                if (this.preferredDealers == value)
                    return;
                this.preferredDealers = value;
                this.RaisePropertyChanged(() => this.DealerGroupings);
                this.RaisePropertyChanged(() => this.PreferredDealers);
            }
        }

        /// <summary>
        /// Gets the show dealer record command.
        /// </summary>
        /// <value>The show dealer record command.</value>
        public CommandEx ShowDealerRecordCommand
        {
            get
            {
                // Created on first read and reused on every later read.
                return this.showDealerRecordCommand
                    ?? (this.showDealerRecordCommand = new CommandEx(record =>
                        {
                                if (record != null)
                            {
                                // The parameter is cast to Dealer, so the list must pass a Dealer
                                // or a DealerViewModel; any other type throws
                                // InvalidCastException, while null is ignored.
                                NavigateTo<DealerReadPageModel>((Dealer)record);
                            }

                        }, "ShowDealerRecordCommand"));
            }
        }              

        /// <summary>
        /// Retrieve dealers from API
        /// </summary>
        protected override async Task OnNavigatedTo(PageModelNavigationEventArgs navEventArgs)
        {            

            // If location services are off, nothing else runs and any groups from an earlier visit
            // stay as they were.
            if(!this.locationService.IsLocationServiceEnabled())
            {
               await this.DialogService.ShowAndLogErrorMessage(GlobalAlert.GPSNeedsAccessToLocationServices.GetDisplayValue(), this);
               return;
            }

            // get users current location
            if (this.locationService.HasValidCurrentLocation())
            {
                var geoLocation = locationService.GetCurrentLocation();
                // A position of exactly (0, 0) is handled the same way as having no valid location
                // at all.
                if (geoLocation.Equals(zeroLocation))
                {
                    await ShowErrorMessage(GlobalAlert.GPSHasNoPosition.GetDisplayValue());
                    return;
                }

                //set the current position from geo location..
                this.CurrentLocation = new Position() { Latitude = geoLocation.Latitude, Longitude = geoLocation.Longitude };               
            }
            else
            {
                await ShowErrorMessage(GlobalAlert.GPSHasNoPosition.GetDisplayValue());
                return;
            }

            // The list is rebuilt only on forward navigation; coming back keeps the earlier
            // groups, whose items still hold the position they were built with even though
            // CurrentLocation was just refreshed.
            if (navEventArgs.Forward)
            {
                
                // Only the host name is probed, via DnsSafeHost, with a three-second limit; an
                // unreachable host stops handling before the list is built.
                var uri = new Uri(AppConfig.YelpApiBaseUrl);
                var reachable = await this.network.IsReachable(uri.DnsSafeHost, TimeSpan.FromSeconds(3));
                if (!reachable)
                {
                    await ShowErrorMessage(GlobalAlert.NetworkConnectionNotAvailable.GetDisplayValue());
                    return;
                }                

                await PopulateDealersList();
            }
            await Task.Delay(0);
        }

        async Task PopulateDealersList()
        {
            // The preferred group below is built from this User's PreferredDealers collection.
            var user = new User() { Username = "contact.a@example.com", };

                localDealers = new ObservableCollection<Dealer>();

                localDealers.Add(new Dealer() { Name ="HyperionMoto", Address = new Address(){City = "Kirkland", State = "WA", ZipCode="98004"}, Email = "contact.a@example.com", Phone = "(555) 0100065", ProductLines = new ObservableCollection<string> { "Allocation", "Product One", "Product Three", "Product Five" } });
                localDealers.Add(new Dealer() { Name = "AluminaMoto", Address = new Address() { City = "Bellevue", State = "WA", ZipCode = "980033" }, Email = "contact.b@example.com", Phone = "(555) 0100066", ProductLines = new ObservableCollection<string> { "Allocation", "Product One", "Product Three", "Product Five" } });
                localDealers.Add(new Dealer() { Name = "MyDealer", Address = new Address() { City = "Seattle", State = "WA", ZipCode = "980033" }, Email = "contact.c@example.com", Phone = "(555) 0100067", ProductLines = new ObservableCollection<string> { "Allocation", "Product One", "Product Three", "Product Five" } });
                localDealers.Add(new Dealer() { Name = "My Motors", Address = new Address() { City = "Dallas", State = "TX", ZipCode = "71604" }, Email = "contact.d@example.com", Phone = "(555) 0100068", ProductLines = new ObservableCollection<string> { "Allocation", "Product One", "Product Three", "Product Five" } });
                localDealers.Add(new Dealer() { Name = "Grey Motors", Address = new Address() { City = "Austin", State = "TX", ZipCode = "87813" }, Email = "contact.d@example.com", Phone = "(555) 0100068", ProductLines = new ObservableCollection<string> { "Allocation", "Product One", "Product Three", "Product Five" } });
                localDealers.Add(new Dealer() { Name = "AngryWulfe", Address = new Address() { City = "Phoenix", State = "AZ", ZipCode = "98764" }, Email = "contact.d@example.com", Phone = "(555) 0100068", ProductLines = new ObservableCollection<string> { "Allocation", "Product One", "Product Three", "Product Five" } });
                localDealers.Add(new Dealer() { Name = "Blueberry Mart", Address = new Address() { City = "Santa Fe", State = "NM", ZipCode = "90987" }, Email = "contact.n@example.com", Phone = "(555) 0100015", ProductLines = new ObservableCollection<string> { "Allocation", "Product One", "Product Three", "Product Five" } });
                localDealers.Add(new Dealer() { Name = "MySelf", Address = new Address() { City = "Albuquerque", State = "NM", ZipCode = "80987" }, Email = "contact.d@example.com", Phone = "(555) 0100011", ProductLines = new ObservableCollection<string> { "Allocation", "Product One", "Product Three", "Product Five" } });

            await Task.Delay(TimeSpan.FromSeconds(1));

            // Dealers without a Position get PositiveInfinity from SortByDistance and land at the
            // end, and OrderBy is stable, so equal keys keep insertion order. None of the dealers
            // above set Position, so all eight sort as infinity and appear in the order they were
            // added.
            var selectedDealers = localDealers.Select(d => new DealerViewModel(d)
            {
                CurrentLocation = this.CurrentLocation
            })
                                              .OrderBy(d => d.SortByDistance)
                                              .ToList();
            var dealerGroup = new DealerGroup("Dealers");
            dealerGroup.AddRange(selectedDealers);
            // Assigning raises DealerGroupings; PreferredDealers is assigned next and raises it
            // again, so bound views rebuild twice.
            this.Dealers = dealerGroup;

            var preferredUserDealers = user.PreferredDealers.Select(d => new DealerViewModel(d)
            {
                CurrentLocation = CurrentLocation
            })
                                                            .OrderBy(d => d.SortByDistance)
                                                            .ToList();
            var preferredDealerGroup = new DealerGroup("Preferred Dealers");
            preferredDealerGroup.AddRange(preferredUserDealers);
            this.PreferredDealers = preferredDealerGroup;
        }

        /// <summary>
        /// Flags every item in place and returns the same group object, which lets the
        /// DealerGroupings getter add it directly.
        /// </summary>
        DealerGroup SetPreferredStatus(DealerGroup group)
        {
            foreach (var d in group)
                d.IsPreferredDealer = true;

            return group;
        }

        /// <summary>
        /// A list of dealer view models with a read-only heading, used as one section of
        /// DealerGroupings.
        /// </summary>
        public class DealerGroup : List<DealerViewModel>
        {
            string groupName;
            public DealerGroup(string groupName)
            {
                this.groupName = groupName;
            }

            public string GroupName
            {
                get
                {
                    return this.groupName;
                }
            }
        }

        /// <summary>
        /// Adds the user's position and a preferred flag to a dealer so the list can show and sort
        /// by distance.
        /// </summary>
        public class DealerViewModel : Dealer
        {
            Position currentLocation;
            bool preferredDealer;

            public DealerViewModel()
            {
            }

            /// <summary>
            /// Copies properties through their setters, which sets IsChanged on the new object;
            /// Address, Hours, Position and the ProductLines collection are shared with the source
            /// dealer.
            /// </summary>
            public DealerViewModel(Dealer dealer)
            {
                this.Address = dealer.Address;
                this.Email = dealer.Email;
                this.Hours = dealer.Hours;
                this.Id = dealer.Id;
                this.Name = dealer.Name;
                this.Phone = dealer.Phone;
                this.Position = dealer.Position;
                this.ProductLines = dealer.ProductLines;
                this.Website = dealer.Website;
            }

            public bool IsPreferredDealer
            {
                get
                {
                    return this.preferredDealer;
                }
                set
                {
                    if (this.preferredDealer == value)
                        return;

                    this.preferredDealer = value;
                    this.IsChanged = true;
                    this.OnPropertyChanged(() => this.IsPreferredDealer);
                }
            }

            public double SortByDistance
            {
                get
                {
                    // Distance in meters, or PositiveInfinity when none can be computed; for
                    // example a dealer 2.5 km away gets key 2500 and sorts ahead of one with no
                    // Position.
                    Distance? d = DistanceToUser;
                    return d.HasValue ? d.Value.Meters : double.PositiveInfinity;
                }
            }

            public Distance? DistanceToUser
            {
                get
                {
                    // No distance when either the dealer's Position or the user's location is
                    // missing.
                    if (this.Position == null || this.CurrentLocation == null)
                        return null;

                    return this.CurrentLocation.DistanceTo(this.Position);
                }
            }

            public Position CurrentLocation
            {
                get
                {
                    return this.currentLocation;
                }
                set
                {
                    if (this.currentLocation == value)
                        return;
                    this.currentLocation = value;
                    this.IsChanged = true;
                    // DistanceToUser and SortByDistance are computed from CurrentLocation, so they
                    // are announced as changed along with it.
                    this.OnPropertyChanged(() => DistanceToUser);
                    this.OnPropertyChanged(() => SortByDistance);
                    this.OnPropertyChanged(() => CurrentLocation);
                }
            }
        }

        /// <summary>
        /// Shows an alert message
        /// </summary>
        /// <returns>The error message.</returns>
        /// <param name="message">Error message.</param>
        async Task ShowErrorMessage(string message)
        {
            // The warning is logged only after the awaited alert completes.
            await this.DialogService.AlertAsync(message, "Error");

            // Log if there was an error retrieving
             this.Log().Warn(message);
        }
    }
}
