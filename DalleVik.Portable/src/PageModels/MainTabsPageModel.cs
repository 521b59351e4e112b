/*
 * Builds and maintains the bottom tab bar of the main screen, deciding which tabs appear and which
 * page model each tab opens from the authentication state, the signed-in user's vehicles, the link
 * connection and the app SKU. The constructor subscribes to vehicle, link and authentication
 * messages, and each of these re-runs OnNavigatedTo, which calls PopulateAllTabs. PopulateAllTabs
 * sorts the situation into a TabConfiguration and retargets the six shared TabItem instances in
 * place. It replaces AllTabs only when the configuration changed or no list exists yet. Other
 * messages and SetActiveTab only move ActiveTab between those same instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.BluetoothLink;
using DalleVik.Portable.Models;
using DalleVik.Portable.Storage;
using Splat;
using Xamarin.Forms;

namespace DalleVik.Portable.PageModels
{
    /// <summary>
    /// The tab bar at the bottom of the app's main screen.
    /// </summary>
    public class MainTabsPageModel : PageModelBase, IEnableLogger
    {
        /// <summary>
        /// Each value selects one set of page model types for the tabs; Guest is the enum's default
        /// value, so lastSetTabConfiguration starts as Guest before any population has run.
        /// </summary>
        private enum TabConfiguration
        {
            Guest,
            SignedInNoVehicles,
            SignedInWithVehicles,
            SignedInWithCompatibleVehicleConnected,
            SignedInWithCompatibleVehicleDisconnected,
            SignedInWithIncompatibleVehicle,
        }

        /// <summary>
        /// Compared with the newly computed configuration to skip rebuilding the list; because it
        /// starts as Guest, a first call that also computes Guest is rebuilt only because AllTabs
        /// is still null.
        /// </summary>
        private TabConfiguration lastSetTabConfiguration;

        private UserRepository userRepository;
        private ILinkDataHandler linkDataHandler;
        private AuthenticationStateMachine authenticationStateMachine;
        private CommandEx doLoginSequenceCommand;

        /// <summary>
        /// The six items are created once and reused for every configuration, with PopulateAllTabs
        /// changing their PageModelType and Title in place, so ActiveTab and IsMapTabActive keep
        /// referring to the items that appear in each new list; titles start empty and are filled
        /// only on iOS.
        /// </summary>
        private TabItem tabBattery = new TabItem
        {
            Icon = "TabBarBattery.png",
            Title = string.Empty,
            StyleId = "tabitemBattery"
        };

        private TabItem tabPerformance = new TabItem
        {
            Icon = "TabBarGauges.png",
            Title = string.Empty,
            StyleId = "tabitemPerformance"
        };

        private TabItem tabMap = new TabItem
        {
            Icon = "TabBarMap.png",
            Title = string.Empty,
            StyleId = "tabitemMap"
        };

        private TabItem tabMaintenance = new TabItem
        {
            Icon = "TabBarMaintenance.png",
            Title = string.Empty,
            StyleId = "tabitemMaintenance"
        };

        private TabItem tabMore = new TabItem
        {
            Icon = "TabBarMore.png",
            Title = string.Empty,
            StyleId = "tabitemMore"
        };

        private TabItem tabRides = new TabItem
        {
            Icon = "TabBarRides.png",
            Title = string.Empty,
            StyleId = "tabitemRides"
        };

        /// <summary>
        /// Initializes a new instance of the <see cref="MainTabsPageModel"/> class.
        /// </summary>
        public MainTabsPageModel(UserRepository userRepository, AuthenticationStateMachine authenticationStateMachine, ILinkDataHandler linkDataHandler)
        {
            this.Log().Debug("MainTabsPageModel.Constructor");

            this.userRepository = userRepository;
            this.authenticationStateMachine = authenticationStateMachine;
            this.linkDataHandler = linkDataHandler;

            // If the user's vehicles change, re-evaluate the tab structure.
            this.SubscribeOnMainThread<VehiclesChangedMesssage>(
                _ =>
                {
                    // The returned task is not awaited here; OnNavigatedTo catches and logs its
                    // own exceptions, so a failure does not escape this handler.
                    this.OnNavigatedTo(null);
                });

            // A connect or disconnect can move a GEM user between the connected and disconnected
            // compatible configurations, so the tabs are recomputed.
            this.SubscribeOnMainThread<LinkStateChangedMessage>(
                _ =>
                {
                    this.OnNavigatedTo(null);
                });

            this.SubscribeOnMainThread<AuthenticationStateChangedMessage>(
                async msg =>
                {
                    this.Log().Debug("Received authentication message in MainTabsPageModel. Current state is {0}", msg.NewAuthenticationState);

                    // The None state is skipped; any other state, including Anonymous, triggers a
                    // recompute, and Anonymous yields the guest tabs.
                    if (msg.NewAuthenticationState != AuthenticationState.None)
                    {
                        await this.OnNavigatedTo(null);
                    }
                });

            this.SubscribeOnMainThread<NavigateToMapItemDetailMessage>(
                msg =>
                {
                    // Only messages that ask for a tab change switch to the map tab; others leave
                    // the active tab as it is.
                    if (msg.ChangeTabs)
                    {
                        this.ActiveTab = this.tabMap;
                    }
                });

            this.SubscribeOnMainThread<NavigateToRecordTabMessage>(
                msg =>
                {
                    // Switches to the rides item whatever the message carries.
                    this.ActiveTab = this.tabRides;
                });

            // Tab requests from the common event hub go through SetActiveTab, so tab types it does
            // not map are ignored.
            AppIoC.Resolve<Common.Events.IEventHub>().SubscribeOnUiThread<NavigateToTabMessage>(msg => this.SetActiveTab(msg.TabType));
            // The map controller shows the map tab through these tabs.
            AppIoC.Resolve<Controllers.IMainMapController>().MainTabsPageModel = this;
        }

        /// <summary>
        /// Whether the "login" button on some pages should appear.
        /// </summary>
        public bool ShouldLoginBeOffered
        {
            get
            {
                // True only in the None state; an Anonymous user, who sees the guest tabs, is not
                // offered login through this property.
                return authenticationStateMachine.CurrentState == AuthenticationState.None;
            }
        }

        /// <summary>
        /// Command for logging in.
        /// </summary>
        public CommandEx DoLoginSequenceCommand
        {
            get
            {
                // Created on first read and cached, so every reader gets the same command; running
                // it opens the welcome walkthrough modally.
                return doLoginSequenceCommand ?? (doLoginSequenceCommand = new CommandEx(_ => NavigateToModal<WelcomeWalkthroughPageModel>(), "DoLoginSequenceCommand"));
            }
        }

        private List<TabItem> allTabs;

        /// <summary>
        /// Gets or sets the list of all tabs.
        /// </summary>
        /// <remarks>
        /// This is the collection of tabs that will be visible on screen.
        /// </remarks>
        public List<TabItem> AllTabs
        {
            get
            {
                return allTabs;
            }

            private set
            {
                // Assigning the same list instance raises no notification; PopulateAllTabs always
                // assigns a fresh list, so each rebuild notifies.
                if (allTabs == value)
                {
                    return;
                }

                allTabs = value;

                RaisePropertyChanged("AllTabs");
            }
        }

        private TabItem activeTab;

        /// <summary>
        /// Gets or sets the currently active tab.
        /// </summary>
        /// <remarks>
        /// This is the tab that should be highlighted when the user is viewing a particular page.
        /// </remarks>
        public TabItem ActiveTab
        {
            get
            {
                return activeTab;
            }

            set
            {
                // Selecting the tab that is already active raises no change notification.
                if (activeTab == value)
                {
                    return;
                }

                activeTab = value;

                RaisePropertyChanged("ActiveTab");
            }
        }

        /// <summary>
        /// Computed on each read by comparing ActiveTab with the shared map item.
        /// </summary>
        public bool IsMapTabActive => ActiveTab == tabMap;

        /// <summary>
        /// Selects the tab of the given type; a type with no tab in this layout changes nothing.
        /// </summary>
        public void SetActiveTab(TabType tabType)
        {
            // Maps each of the six known tab types to its shared item; any other value yields
            // null.
            var tab = tabType switch { TabType.Map => tabMap, TabType.Rides => tabRides, TabType.Performance => tabPerformance, TabType.Battery => tabBattery, TabType.Maintenance => tabMaintenance, TabType.More => tabMore, _ => null };
            if (tab != null)
            {
                ActiveTab = tab;
            }
        }

        protected override async Task OnNavigatedTo(PageModelNavigationEventArgs navEventArgs)
        {
            this.Log().Debug("MainTabsPageModel.OnNavigatedTo");

            // Errors from reading the user or building the tabs are logged and swallowed here, so
            // they never reach the message handlers that call this method.
            try
            {
                await PopulateAllTabs();
            }
            catch (Exception exc)
            {
                this.Log().ErrorException("MainTabsPageModel.OnNavigatedTo", exc);
            }
        }



        /// <summary>
        /// Returns false for a null or empty VIN; otherwise true only when the VIN contains both
        /// substrings, in any position, so a VIN with just one of them counts as incompatible.
        /// </summary>
        private bool IsCompatibleVehicle(Vehicle vehicle)
        {
            var returnBool = false;

            if (!string.IsNullOrEmpty(vehicle.Vin))
            {
                returnBool = vehicle.Vin.Contains("52CG") && vehicle.Vin.Contains("G0");
            }

            return returnBool;
        }

        private async Task PopulateAllTabs()
        {
            // Starts as Guest; the Anonymous branch keeps that, and every other authentication
            // state reads the stored user.
            var tabConfiguration = TabConfiguration.Guest;

            if (authenticationStateMachine.CurrentState == AuthenticationState.Anonymous)
            {
                tabConfiguration = TabConfiguration.Guest;
            }
            else
            {
                // A null user is treated the same as a user with a null or empty vehicle list in
                // both SKU branches below.
                var user = await userRepository.Get();
                // Outside GEM there is no compatibility check: one vehicle of any kind is enough
                // for SignedInWithVehicles.
                if (AppConfig.AppSku != AppSku.GEM)
                {
                    if (user != null && user.Vehicles != null && user.Vehicles.Count > 0)
                    {
                        tabConfiguration = TabConfiguration.SignedInWithVehicles;
                    }
                    else
                    {
                        tabConfiguration = TabConfiguration.SignedInNoVehicles;
                    }
                }
                else
                {
                    if (user != null && user.Vehicles != null && user.Vehicles.Count > 0)
                    {
                        var vehiclesList = user.Vehicles;

                        // should we DisplayEbSetupControl?
                        var displayEbSetupControl = vehiclesList.Any(this.ShouldDisplayEbSetupControl);

                        // One compatible vehicle anywhere in the list is enough, and the link
                        // state splits that case: a compatible vehicle while disconnected gives
                        // SignedInWithCompatibleVehicleDisconnected, while no compatible vehicle
                        // gives SignedInWithIncompatibleVehicle whatever the link state is.
                        var currentlyConnected = this.linkDataHandler.IsConnected;

                        if (displayEbSetupControl && currentlyConnected)
                        {
                            tabConfiguration = TabConfiguration.SignedInWithCompatibleVehicleConnected;

                        }
                        else if (displayEbSetupControl && !currentlyConnected)
                        {
                            tabConfiguration = TabConfiguration.SignedInWithCompatibleVehicleDisconnected;
                        }
                        else
                        {
                            tabConfiguration = TabConfiguration.SignedInWithIncompatibleVehicle;
                        }
                    }
                    else
                    {
                        tabConfiguration = TabConfiguration.SignedInNoVehicles;
                    }
                }
            }

            this.Log().Debug("MainTabsPageModel.PopulateAllTabs newconfig: {0}  oldconfig: {1}  alltabsnull: {2}", tabConfiguration.ToString(), this.lastSetTabConfiguration.ToString(), this.AllTabs == null ? "y" : "n");

            // On iOS the titles are reset to the TabType names on every call, even when the
            // configuration is unchanged; on other platforms they stay empty.
            if(Device.OS == TargetPlatform.iOS)
            {
                this.tabBattery.Title = TabType.Battery.ToString();
                this.tabPerformance.Title = TabType.Performance.ToString();
                this.tabMap.Title = TabType.Map.ToString();
                this.tabMaintenance.Title = TabType.Maintenance.ToString();
                this.tabMore.Title = TabType.More.ToString();
                this.tabRides.Title = TabType.Rides.ToString();
            }

            // Rebuild only when the configuration differs from the last one applied or no list
            // exists yet; otherwise the current list and the items' page model types are kept as
            // they are.
            if (this.lastSetTabConfiguration != tabConfiguration || this.AllTabs == null)
            {
                var newtabs = new List<TabItem>();
                switch (tabConfiguration)
                {
                    case TabConfiguration.Guest:
                        // Guest uses the guest variants for battery, maintenance and rides, while
                        // performance, map and more use the same page models as signed-in users.
                        this.tabBattery.PageModelType = typeof(ElectricVehicleDashboardGuestPropPageModel);
                        this.tabPerformance.PageModelType = typeof(GaugesPageModel);
                        this.tabMap.PageModelType = typeof(MapPageModel);
                        this.tabMaintenance.PageModelType = typeof(VehicleGuestPropPageModel);
                        this.tabMore.PageModelType = typeof(MoreTabPageModel);
                        this.tabRides.PageModelType = typeof(RecordingsGuestPropPageModel);
                        break;
                    default:
                        // all other cases...
                        this.tabPerformance.PageModelType = typeof(GaugesPageModel);
                        this.tabMap.PageModelType = typeof(MapPageModel);
                        this.tabMore.PageModelType = typeof(MoreTabPageModel);
                        this.tabRides.PageModelType = typeof(RecordingsPageModel);

                        // Guest is handled above, so in this branch every configuration except
                        // SignedInNoVehicles has at least one vehicle, and only that one gets the
                        // empty garage page.
                        this.tabMaintenance.PageModelType =
                            (tabConfiguration == TabConfiguration.SignedInWithVehicles
                            || tabConfiguration == TabConfiguration.SignedInWithCompatibleVehicleConnected
                            || tabConfiguration == TabConfiguration.SignedInWithCompatibleVehicleDisconnected
                            || tabConfiguration == TabConfiguration.SignedInWithIncompatibleVehicle)
                            ? typeof(VehicleReadPageModel)
                            : typeof(EmptyGaragePageModel);

                        // No vehicles gives the add-compatible-vehicle page and the two compatible
                        // states give the dashboard or the link page; both SignedInWithVehicles,
                        // used outside GEM, and SignedInWithIncompatibleVehicle fall through to
                        // the not-compatible page.
                        if (tabConfiguration == TabConfiguration.SignedInNoVehicles)
                        {
                            this.tabBattery.PageModelType = typeof(ElectricVehicleAddCompatibleVehiclePageModel);
                        }
                        else if (tabConfiguration == TabConfiguration.SignedInWithCompatibleVehicleConnected)
                        {
                            this.tabBattery.PageModelType = typeof(ElectricVehicleDashboardPageModel);
                        }
                        else if (tabConfiguration == TabConfiguration.SignedInWithCompatibleVehicleDisconnected)
                        {
                            this.tabBattery.PageModelType = typeof(ElectricVehicleLinkValuePropPageModel);
                        }
                        else
                        {
                            this.tabBattery.PageModelType = typeof(ElectricVehicleNotCompatiblePageModel);
                        }
                        break;
                }

                // The SKU decides which items appear and in what order; each branch starts with
                // the map tab, at most one branch matches, and an SKU matched by none leaves the
                // list empty. Items left out keep their page model type but are not shown.
                if (AppConfig.AppSku == AppSku.GEM)
                {
                    newtabs.Add(this.tabMap);
                    newtabs.Add(this.tabBattery);
                    newtabs.Add(this.tabMaintenance);
                    newtabs.Add(this.tabMore);
                }

                if (AppConfig.AppSku == AppSku.IND)
                {
                    newtabs.Add(this.tabMap);
                    newtabs.Add(this.tabRides);
                    newtabs.Add(this.tabMaintenance);
                    newtabs.Add(this.tabMore);

                }

                if (AppConfig.AppSku == AppSku.ORV)
                {
                    newtabs.Add(this.tabMap);
                    newtabs.Add(this.tabRides);
                    newtabs.Add(this.tabPerformance);
                    newtabs.Add(this.tabMaintenance);
                    newtabs.Add(this.tabMore);
                }

                if (AppConfig.AppSku == AppSku.BMW)
                {
                    newtabs.Add(this.tabMap);
                    newtabs.Add(this.tabRides);
                    newtabs.Add(this.tabPerformance);
                    newtabs.Add(this.tabMaintenance);
                    newtabs.Add(this.tabMore);
                }

                if (AppConfig.AppSku == AppSku.VIC)
                {
                    newtabs.Add(this.tabMap);
                    newtabs.Add(this.tabRides);
                    newtabs.Add(this.tabMaintenance);
                    newtabs.Add(this.tabMore);
                }

                // The configuration is recorded before the new list is published, and both happen
                // only on this rebuild path, so an unchanged configuration never raises AllTabs.
                this.lastSetTabConfiguration = tabConfiguration;
                this.AllTabs = newtabs;
            }
        }

        /// <summary>
        /// Whether the EB setup control should be displayed for the given vehicle.
        /// </summary>
        private bool ShouldDisplayEbSetupControl(Vehicle v)
        {
            // Whether the setup control shows depends only on the VIN check in
            // IsCompatibleVehicle.
            return this.IsCompatibleVehicle(v);
        }
    }
}
