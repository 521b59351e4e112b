/*
 * Backs a page where the rider turns group tracking on or off, sees a list of rider groups, adds
 * groups and picks a profile color. The on/off flag is loaded from the stored configuration when
 * the page is navigated to. It is written back, and used to start or stop the tracking service,
 * only when the done command runs, just before navigating back. The group list is built in memory
 * from generated sample riders. Setters raise change notifications for dependent properties so
 * bound views refresh.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using DalleVik.Portable.Storage;
using Xamarin.Forms;

namespace DalleVik.Portable.PageModels
{
    public class BuddyTrackPageModel : PageModelBase
    {
        /// <summary>
        /// Backing field for the tracking switch; InstructionsText is computed from it, so both
        /// notify together.
        /// </summary>
        private bool _buddyTrackerIsOn;
        private ILocationService locationService;
        private ObservableCollection<BuddyTrackGroup> _riderGroups;
        private BuddyTrackServiceBase buddyTrackService;
        private UserRepository userRepository;
        private ConfigurationRepository configRepository;
        private string _nearbyRidersText;

        public BuddyTrackPageModel(UserRepository userRepository, ConfigurationRepository configRepository, ILocationService locationService, BuddyTrackServiceBase buddyTrackService)
        {
            this.locationService = locationService;
            
            BuddyTrackerIsOn = false;
            // Fixed text; nothing in this class updates it later.
            RidersInRangeText = "12 riders within 10 miles";
            this.buddyTrackService = buddyTrackService;
            this.userRepository = userRepository;
            this.configRepository = configRepository;


            // Starts with three sample groups, so ListViewHeight begins at 3 * 50 = 150.
            RiderGroups = new ObservableCollection<BuddyTrackGroup> { CreateDummyBuddyTrackGroup("Test Rider's Riders"), CreateDummyBuddyTrackGroup("Estes stuff that dreams are made of"), CreateDummyBuddyTrackGroup("That's not snowflake") };
        }

        public bool BuddyTrackerIsOn
        {
            get { return _buddyTrackerIsOn; }
            set
            {
                // Skipping equal values keeps the loading in OnNavigatedTo from raising
                // notifications when nothing changed.
                if (_buddyTrackerIsOn == value)
                    return;

                _buddyTrackerIsOn = value;
                // InstructionsText has no setter of its own, so the view only re-reads it when
                // this name is raised here.
                RaisePropertyChanged("InstructionsText");
                RaisePropertyChanged("BuddyTrackerIsOn");
            }
        }

        public double ListViewHeight
        {
            // Computed on each read and not cached, so views only see a new value when
            // ListViewHeight is raised, as after CreateGroupCommand adds a group (150 becomes
            // 200).
            get { return RiderGroups.Count * 50; }
        }

        public ObservableCollection<BuddyTrackGroup> RiderGroups
        {
            get { return _riderGroups; }
            private set
            {
                if (_riderGroups == value)
                    return;

                _riderGroups = value;
                RaisePropertyChanged("ListViewHeight");
                // Raising CreateGroupCommand makes bindings call its getter again, which builds a
                // fresh command instance.
                RaisePropertyChanged("CreateGroupCommand");
                RaisePropertyChanged("RiderGroups");
            }
        }

        public string InstructionsText
        {
            get
            {
                if (BuddyTrackerIsOn)
                {
                    return "Create or join a group to see your friends\nwhile you ride together.";
                }
                else
                {
                    return "Turn on Group Tracking to see\nnearby riders on the trails.";
                }
            }
        }

        public string RidersInRangeText
        {
            get { return _nearbyRidersText; }
            set
            {
                if (string.Equals(_nearbyRidersText, value))
                    return;

                _nearbyRidersText = value;
                RaisePropertyChanged("RidersInRangeText");
            }
        }

        public CommandEx CreateGroupCommand
        {
            get
            {
                // Each read of this property returns a new command object wrapping the same
                // action.
                return new CommandEx(() =>
                {
                    // The name comes from the current count, e.g. with three groups the new one is
                    // "New Group 4".
                    var num = RiderGroups.Count + 1;
                    var name = "New Group " + num;
                    var group = CreateDummyBuddyTrackGroup(name);
                    // Inserting at index 0 shows the newest group first; the collection notifies
                    // its own change, but the derived height does not, hence the explicit raise
                    // below.
                    RiderGroups.Insert(0, group);
                    RaisePropertyChanged("ListViewHeight");
                }, "CreateGroupCommand");
            }
        }

        public CommandEx DoneCommand
        {
            get
            {
                return new CommandEx(async () =>
                    {
                    
                            // The flag is saved before tracking is started or stopped, so the
                            // stored value matches the switch even if starting tracking throws.
                            await configRepository.Upsert((Configuration c) =>
                            {
                                c.BuddyTrackingOn = BuddyTrackerIsOn;
                            });


                            if (BuddyTrackerIsOn)
                            {
                                // Starting is awaited, so navigation back waits for it to finish.
                                await buddyTrackService.StartGroupRideTracking();                   
                            }
                            else
                            {
                                buddyTrackService.StopGroupRideTracking();
                            }

                        // Runs last, after the setting is saved and the tracking state applied.
                        await GoBack(false);
                        
                    }, null, "DoneCommand");
             }
        }

        public CommandEx ShowRiderProfile
        {
            get
            {
                return new CommandEx(() =>
                {
                    // Because the delegate is typed as Action, each action sheet item returns
                    // without waiting for the user record to be saved.
                    Action<BuddyProfileColor> setChoice = async color =>
                    {
                   await userRepository.Upsert(u => u.BuddyProfileColor = color);
                    };

                    var config = new Acr.UserDialogs.ActionSheetConfig()
                        .SetTitle("Choose Profile Color")
                        .Add("Blue", () => setChoice(BuddyProfileColor.Blue))
                        .Add("Brown", () => setChoice(BuddyProfileColor.Brown))
                        .Add("Green", () => setChoice(BuddyProfileColor.Green))
                        .Add("Orange", () => setChoice(BuddyProfileColor.Orange))
                        .Add("Purple", () => setChoice(BuddyProfileColor.Purple))
                        .Add("Red", () => setChoice(BuddyProfileColor.Red));

                    // Only shows the sheet; the color is stored when the rider taps an item, and
                    // nothing happens if the sheet is dismissed.
                    this.DialogService.ActionSheet(config);

                }, "ShowRiderProfile");
            }
        }

        protected override async Task OnNavigatedTo(PageModelNavigationEventArgs navEventArgs)
        {
            // Re-reads the stored configuration each time the page appears, so the switch reflects
            // the last value saved by the done command.
            var config = await configRepository.Get(false);
            BuddyTrackerIsOn = config.BuddyTrackingOn;
        }


        /// <summary>
        /// Each group gets a new Guid, and each of its four sample riders lists that Guid in
        /// RiderGroups, linking rider to group; the riders get their own new Guids and the same
        /// value for GeoCoordinate and Location.
        /// </summary>
        private BuddyTrackGroup CreateDummyBuddyTrackGroup(string groupName)
        {
            var id = Guid.NewGuid();

            var group = new BuddyTrackGroup(locationService)
            {
                GroupName = groupName,
                IsSelected = false,
                Guid = id,
                Riders = new ObservableCollection<BuddyTrackRider>{
                    new BuddyTrackRider { GeoCoordinate = new GeoCoordinate(44.941943, -93.238424), Email = "rider@example.com", Location = new GeoCoordinate(44.941943, -93.238424), Name = "Test Rider", Phone = "555-555-5555", Guid = Guid.NewGuid(), RiderGroups = new List<Guid>{ id} },
                    new BuddyTrackRider { GeoCoordinate = new GeoCoordinate(44.94197, -93.238424), Email = "rider2@example.com", Location = new GeoCoordinate(44.94197, -93.238424), Name = "Test Rider2", Phone = "555-555-5555", Guid = Guid.NewGuid(), RiderGroups = new List<Guid>{ id} },
                    new BuddyTrackRider { GeoCoordinate = new GeoCoordinate(44.94191, -93.238424), Email = "rider3@example.com", Location = new GeoCoordinate(44.94191, -93.238424), Name = "Test Rider3", Phone = "555-555-5555", Guid = Guid.NewGuid(), RiderGroups = new List<Guid>{ id} },
                    new BuddyTrackRider { GeoCoordinate = new GeoCoordinate(44.94191, -93.238424), Email = "rider4@example.com", Location = new GeoCoordinate(44.94191, -93.238424), Name = "Test Rider4", Phone = "555-555-5555", Guid = Guid.NewGuid(), RiderGroups = new List<Guid>{ id} }
                }
            };

            return group;
        }
    }
}
