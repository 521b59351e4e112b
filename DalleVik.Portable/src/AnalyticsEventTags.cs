/*
 * Supplies fixed analytics event-name strings, grouped into one nested static class per screen or
 * feature. Each nested class holds a Root text, and its event properties pass a short label
 * through the private Tag extension, which joins them as root, space-hyphen-space, label. Because
 * every class has its own root, a label repeated across classes, such as "Pull to Refresh", still
 * yields distinct names. The getters rebuild their string on each read and share no mutable state,
 * so no call order is needed. Constants that skip Tag carry no prefix and sit beside the events as
 * plain keys or values.
 */
namespace DalleVik.Portable
{
    /// <summary>
    /// The enclosing class owns the Tag helper; since Tag is private, only this class and the
    /// classes nested in it can call it, and outside code sees only the finished strings.
    /// </summary>
    public static class AnalyticsEventTags
    {
        /// <summary>
        /// The receiver is the label and the parameter is the prefix, so the output order is the
        /// reverse of the call: "Tap Dealer".Tag("Map Page") gives "Map Page - Tap Dealer". String
        /// concatenation treats a null operand as empty, so a null label would yield "Map Page - "
        /// with the separator left dangling. No trimming, casing or validation is done, so each
        /// part passes through exactly as typed.
        /// </summary>
        static string Tag(this string tag, string root) => root + " - " + tag;

        public static class MapPage
        {
            /// <summary>
            /// A const with no access modifier is private, so this root is visible only inside
            /// MapPage and is inlined into each getter below at compile time.
            /// </summary>
            const string Root = "Map Page";

            /// <summary>
            /// These two constants bypass Tag, so their text is just "Layer - ON/OFF" and "Result"
            /// with no "Map Page" prefix. Being const, they can appear in switch labels or
            /// attribute arguments, which the computed properties below cannot. LayerOnOff already
            /// holds " - " in its own text even though it never went through Tag.
            /// </summary>
            public const string LayerOnOff = "Layer - ON/OFF";
            public const string Result = "Result";

            /// <summary>
            /// Each property here is expression-bodied, so every read concatenates a new string
            /// rather than returning a cached one; two reads compare equal by value, not
            /// necessarily by reference. TapDealer yields "Map Page - Tap Dealer".
            /// </summary>
            public static string TapDealer => "Tap Dealer".Tag(Root);
            public static string TapContactWebsite => "Tap Contact Website".Tag(Root);
            public static string TapMapFeature => "Tap Map Feature".Tag(Root);
            public static string LayerToggled => "Layer Toggled".Tag(Root);
            public static string LongTapMap => "Long Tap Map".Tag(Root);
            public static string Select2d3dMode => "Select 2D/3D Mode".Tag(Root);
            public static string PoiSearch => "POI Search".Tag(Root);
            public static string TapPoiWebsite => "Tap POI Website".Tag(Root);
            public static string TapPoi => "Tap POI".Tag(Root);
            public static string RideTypeChanged => "Ride Type Changed".Tag(Root);
            public static string TapConditionReport => "Tap Condition Report".Tag(Root);
            public static string TapTrailSystemWebsite => "Tap Trail System Website".Tag(Root);
            public static string AddedWaypoint => "Added Waypoint".Tag(Root);
            public static string WeatherRadarLayerEnabled => "Weather RadarLayer Enabled".Tag(Root);
            public static string OpenMoreMenu => "Open More Menu".Tag(Root);
            public static string CloseMoreMenu => "Close More Menu".Tag(Root);
            public static string MoreMenuItemToggled => "More Menu Item Toggled".Tag(Root);
            public static string SendToVehicle => "Send To Vehicle".Tag(Root);
            public static string TapAyvriPlayback => "Tap Ayvri Playback".Tag(Root);
            public static string ViewSharedContent => "View Shared Content".Tag(Root);
            public static string CreateSharedContent => "Create Shared Content".Tag(Root);
            public static string SaveExternalSharedContent => "Save External Shared Content".Tag(Root);

            /// <summary>
            /// nameof(Share) resolves at compile time to the property's own name, giving "Map Page
            /// - Share"; renaming the property therefore also changes the emitted event text.
            /// </summary>
            public static string Share => nameof(Share).Tag(Root);

            /// <summary>
            /// The member names mention MapDrawer but the labels do not, so this reads "Map Page -
            /// Tap Drawer Options" and the next "Map Page - Select Drawer Option"; searching logged
            /// data needs the label text, not the member name.
            /// </summary>
            public static string TapMapDrawerOptions => "Tap Drawer Options".Tag(Root);
            public static string SelectMapDrawerOptions => "Select Drawer Option".Tag(Root);
            public static string ChangeTrackedRideColor => "Change Tracked Ride Color".Tag(Root);
            public static string TapAddPhotos => "Tap Add Photos".Tag(Root);
            /// <summary>
            /// Produces "Map Page - Tap Details", the same label that CommunityMapDrawer.TapDetails
            /// uses, told apart only by its root.
            /// </summary>
            public static string TapMapDrawerDetails => "Tap Details".Tag(Root);
        }

        public static class SharePage
        {
            /// <summary>
            /// The root differs from the class name, so TappedItem reads "Share List - Tap Item"
            /// and nothing in the output says SharePage.
            /// </summary>
            const string Root = "Share List";
            public static string TappedItem => "Tap Item".Tag(Root);
            public static string StopSharing => "Stop Sharing".Tag(Root);
        }

        public static class GroupRidePage
        {
            const string Root = "Group Ride";
            /// <summary>
            /// Toggled, Join, Leave, Created and Selected take their labels from nameof, so Join
            /// gives "Group Ride - Join" and a rename of any of them changes the event text.
            /// </summary>
            public static string Toggled => nameof(Toggled).Tag(Root);
            public static string Join => nameof(Join).Tag(Root);
            public static string Leave => nameof(Leave).Tag(Root);
            public static string MapSelected => "Map Selected".Tag(Root);
            public static string MorePageGroupRideTapped => "More Page Group Ride Tapped".Tag(Root);
            public static string Created => nameof(Created).Tag(Root);
            public static string Selected => nameof(Selected).Tag(Root);
        }

        public static class ExplorePage
        {
            /// <summary>
            /// The explicit private matches the default for class members, so it behaves the same
            /// as the unmarked roots in other classes.
            /// </summary>
            private const string Root = "Explore Page";

            /// <summary>
            /// Yields "Explore Page - Tap Ride Area"; RecordingsPage.TapRideArea shares the label
            /// but its root turns it into "Recordings Page - Tap Ride Area".
            /// </summary>
            public static string TapRideArea => "Tap Ride Area".Tag(Root);
        }

        public static class GaragePage
        {
            private const string Root = "Garage Page";

            /// <summary>
            /// Tag keeps the label's casing, so the lower-case words survive: "Garage Page -
            /// Navigate to vehicle resource".
            /// </summary>
            public static string NavigateToVehicleResource => "Navigate to vehicle resource".Tag(Root);
            public static string VehicleSelected => "Vehicle Selected".Tag(Root);
            public static string TapInfoTab => "Tap Info Tab".Tag(Root);
            public static string TapMaintenanceTab => "Tap Maintenance Tab".Tag(Root);
            public static string OpenMenuItem => "Open Menu Item".Tag(Root);
            public static string OpenResource => "Open Resource".Tag(Root);
            public static string SwipeVehicleCarousel => "Swipe Vehicle Carousel".Tag(Root);
            public static string TapEditVehicle => "Tap Edit Vehicle".Tag(Root);
            public static string TapEditGenerator => "Tap Edit Generator".Tag(Root);
            public static string EditVehicleDone => "Edit Vehicle Done".Tag(Root);
            public static string EditVehicleCancel => "Edit Vehicle Cancel".Tag(Root);
            public static string EditVehicleDelete => "Edit Vehicle Delete".Tag(Root);

            public static string EditGeneratorDelete => "Edit Generator Delete".Tag(Root);
            public static string TapAddVehicle => "Tap Add Vehicle".Tag(Root);
            public static string TapAddSpeedLimitAccessory => "Tap Add Speed Limit Accessory".Tag(Root);
            public static string TapYouth => "Tap Youth".Tag(Root);
            public static string AddVehicleDone => "Add Vehicle Done".Tag(Root);
        }

        public static class YouthPage
        {
            private const string Root = "Youth Page";

            /// <summary>
            /// Every member here follows one pattern, for example "Youth Page - Set Speed Limit".
            /// </summary>
            public static string SetSpeedLimit => "Set Speed Limit".Tag(Root);
            public static string SetRestartLockDelay => "Set Restart Lock Delay".Tag(Root);
            public static string TooManyPasscodeAttempts => "Too Many Passcode Attempts".Tag(Root);
            public static string IncorrectPasscodeOnPush => "Incorrect Passcode on Push".Tag(Root);
            public static string DrawGeofenceMaximumPointsReached => "Draw Geofence Maximum Points Reached".Tag(Root);
            public static string SavedGeofencePoints => "Saved Geofence Points".Tag(Root);
            public static string DrawGeofence => "Draw Geofence".Tag(Root);
            public static string DeleteGeofence => "Delete Geofence".Tag(Root);
            public static string SetGeofenceInsideSpeed => "Set Geofence Inside Speed".Tag(Root);
            public static string SetGeofenceOutsideSpeed => "Set Geofence Outside Speed".Tag(Root);
            public static string FailedPushToVehicle => "Failed Push to Vehicle".Tag(Root);
            public static string SuccessfulPush => "Successful Push".Tag(Root);
            public static string TapAddGeofence => "Tap Add Geofence".Tag(Root);
            public static string TapCreatePasscode => "Tap Create Passcode".Tag(Root);
            public static string TapChangePasscode => "Tap Change Passcode".Tag(Root);
            public static string ToggleMaximumSpeed => "Toggle Maximum Speed".Tag(Root);
            public static string ToggleRestartLockDelay => "Toggle Restart Lock Delay".Tag(Root);
            public static string ToggleRequireHelmet => "Toggle Require Helmet".Tag(Root);
            public static string SetHelmetRequiredBehavior => "Set Helmet Required Behavior".Tag(Root);
        }

        public static class SettingsPage
        {
            private const string Root = "Settings Page";

            /// <summary>
            /// Gives "Settings Page - Toggle Units"; the other settings events are built the same
            /// way from their own labels.
            /// </summary>
            public static string ToggleUnits => "Toggle Units".Tag(Root);
            public static string ToggleKeepPhoneAwake => "Toggle Keep Phone Awake".Tag(Root);
            public static string ToggleLandscapeGauges => "Toggle Landscape Gauges".Tag(Root);
            public static string PushNotificationSetting => "Push Notification Setting".Tag(Root);
            public static string TapAbout => "Tap About".Tag(Root);
            public static string TapLanguage => "Tap Language".Tag(Root);
            public static string ChangeLanguage => "Change Language".Tag(Root);
            public static string TapTermsAndConditions => "Tap Terms And Conditions".Tag(Root);
            public static string TapPrivacyPolicy => "Tap Privacy Policy".Tag(Root);
        }

        public static class Authentication
        {
            const string Root = "Authentication";
            /// <summary>
            /// Login and Logout use nameof, giving "Authentication - Login" and "Authentication -
            /// Logout".
            /// </summary>
            public static string Login => nameof(Login).Tag(Root);
            public static string Logout => nameof(Logout).Tag(Root);
            /// <summary>
            /// The label differs from the member name: "Authentication - Bad or Cancelled Login
            /// Attempt".
            /// </summary>
            public static string BadOrCancelledLogin => "Bad or Cancelled Login Attempt".Tag(Root);
            public static string AskToSignIn => "Asked To Sign In".Tag(Root);
            /// <summary>
            /// Unlike the four event names above it, Selection is a const with no prefix, so its
            /// text is exactly "Selection".
            /// </summary>
            public const string Selection = "Selection";
        }

        public static class RecordingsPage
        {
            private const string Root = "Recordings Page";

            public static string TapTrackRide => "Tap Track My Ride".Tag(Root);
            /// <summary>
            /// Unlike its neighbours, this is a static field, not a property: the string
            /// "Recordings Page - Tap Ride Area" is built once during type initialization and
            /// stored, and reads return that same instance.
            /// </summary>
            public static string TapRideArea = "Tap Ride Area".Tag(Root);
        }

        public static class RidesListPage
        {
            const string Root = "Rides Page";
            /// <summary>
            /// The same label also appears in VehiclesListPage and NotificationsPage; the roots
            /// keep the three apart, for example "Rides Page - Pull to Refresh".
            /// </summary>
            public static string PullToRefresh => "Pull to Refresh".Tag(Root);
            public static string SendToBike => "Send To Bike".Tag(Root);
            public static string TapListItem => "Tap List Item".Tag(Root);
            public static string AddToCollection => "Add To Collection".Tag(Root);
            public static string EnterMultiSelect => "Enter Multi-Select".Tag(Root);
            public static string CancelMultiSelect => "Cancel Multi-Select".Tag(Root);
            public static string ChangeCategory => "Change Category".Tag(Root);
        }

        public static class AreasListPage
        {
            const string Root = "Areas List Page";

            public static string DeleteArea => "Delete Area".Tag(Root);
            public static string TapAddArea => "Tap Add Area".Tag(Root);
        }

        public static class CollectionsListPage
        {
            const string Root = "Collections List Page";
            public static string DeleteCollection => "Delete Collection".Tag(Root);
        }

        public static class VehiclesListPage
        {
            const string Root = "Vehicles List Page";
            /// <summary>
            /// Yields "Vehicles List Page - Pull to Refresh".
            /// </summary>
            public static string PullToRefresh => "Pull to Refresh".Tag(Root);
        }

        public static class RoutesListPage
        {
            const string Root = "Routes List Page";
            public static string DeleteRoute => "Delete Route".Tag(Root);

            /// <summary>
            /// This property returns the bare text without Tag, and PlanRide below uses it as its
            /// root, so PlanRide reads "Planned Rides List Page - Plan Ride" rather than starting
            /// with "Routes List Page". Editing this text also changes PlanRide.
            /// </summary>
            public static string PlannedRidesList => "Planned Rides List Page";
            public static string PlanRide => "Plan Ride".Tag(PlannedRidesList);
        }

        public static class TrackedRidesListPage
        {
            const string Root = "Tracked Rides List Page";
            /// <summary>
            /// The singular and plural labels make two separate events: "Tracked Rides List Page -
            /// Delete Tracked Ride" and "... - Delete Tracked Rides".
            /// </summary>
            public static string DeleteTrackedRide => "Delete Tracked Ride".Tag(Root);
            public static string DeleteTrackedRides => "Delete Tracked Rides".Tag(Root);
            public static string TrackRide => "Track Ride".Tag(Root);
        }

        public static class WaypointsListPage
        {
            const string Root = "Waypoints List Page";
            public static string DeleteWaypoint => "Delete Waypoint".Tag(Root);
            public static string TapAddWaypoint => "Tap Add Waypoint".Tag(Root);
        }

        public static class NotificationsPage
        {
            private const string Root = "Notifications Page";
            /// <summary>
            /// The label is worded differently from the member name: "Notifications Page - Tap
            /// Notification".
            /// </summary>
            public static string NotificationTapped => "Tap Notification".Tag(Root);
            public static string PullToRefresh => "Pull to Refresh".Tag(Root);
        }

        public static class OwnerControls
        {
            const string Root = "Owner Controls";

            public static string OwnerControlsTapped => "Tap Owner Controls".Tag(Root);
            public static string PrivacyTapped => "Tap Privacy".Tag(Root);
            public static string PrivacySettingTapped => "Tap Privacy Setting".Tag(Root);
            public static string PrivacyServicesToggled => "Toggle Privacy Service".Tag(Root);
            /// <summary>
            /// Gives "Owner Controls - Toggle Show Owners Name"; the label, not the member name, is
            /// what appears in the output.
            /// </summary>
            public static string ShowOwnerNamedToggled => "Toggle Show Owners Name".Tag(Root);
            public static string ManageOwnershipTapped => "Tap Manage Ownership".Tag(Root);
        }

        public static class RideCommandPlus
        {
            /// <summary>
            /// The root has no spaces, so names read like "RideCommandPlus - Tap RideCommandPlus".
            /// </summary>
            const string Root = "RideCommandPlus";

            public static string RideCommandPlusTapped => "Tap RideCommandPlus".Tag(Root);
            public static string RequestAccessTapped => "Tap Request Access".Tag(Root);
            public static string OwnThisVehicleTapped => "Tap I Own This Vehicle".Tag(Root);
            public static string VerifyOwnershipContinueTapped => "Tap Verify Ownership Continue".Tag(Root);
            public static string RiderInformationContinueTapped => "Tap Rider Information Continue".Tag(Root);
            public static string LicenseAgreementContinueTapped => "Tap License Agreement Continue".Tag(Root);
            public static string LicenseAgreementCancelTapped => "Tap License Agreement Cancel".Tag(Root);
            /// <summary>
            /// Yields "RideCommandPlus - Tap POP Completed".
            /// </summary>
            public static string POPCompleted => "Tap POP Completed".Tag(Root);
        }

        public static class OfflineMapsPage
        {
            private const string Root = "Offline Maps Page";

            public static string MapDeleted => "Map Deleted".Tag(Root);
            public static string MapDownloadStarted => "Map Download Started".Tag(Root);
        }

        public static class EditProfilePage
        {
            private const string Root = "Edit Profile Page";

            /// <summary>
            /// EditProfilePage and CustomerProfilePage both define TapDone with the label "Tap
            /// Done"; their roots make them "Edit Profile Page - Tap Done" and "Customer Profile
            /// Page - Tap Done".
            /// </summary>
            public static string TapCancel => "Tap Cancel".Tag(Root);
            public static string TapDone => "Tap Done".Tag(Root);
        }

        public static class CustomerProfilePage
        {
            private const string Root = "Customer Profile Page";

            public static string TapChangePassword => "Tap Change Password".Tag(Root);
            public static string TapDone => "Tap Done".Tag(Root);
        }

        public static class CustomerAddressPage
        {
            private const string Root = "Customer Address Page";

            public static string TapChangeCountry => "Tap Change Country".Tag(Root);
            public static string TapChangeRegion => "Tap Change Region".Tag(Root);
            public static string TapSave => "Tap Save".Tag(Root);
        }

        public static class RidingCondition
        {
            /// <summary>
            /// Rating ("Rating") and HasComment ("Has Comment") are unprefixed constants; declaring
            /// them ahead of Root has no effect on their values.
            /// </summary>
            public const string Rating = nameof(Rating);
            public const string HasComment = "Has Comment";

            private const string Root = "Riding Condition";

            public static string Submitted => nameof(Submitted).Tag(Root);
            public static string PopupClosedWithoutSubmission => "Popup closed without submission".Tag(Root);
            /// <summary>
            /// The escaped quotes are part of the text, so the result is Riding Condition - Popup
            /// "Do Not Ask Again" selected, with literal double quotes inside.
            /// </summary>
            public static string PopupDoNotAskAgainSelected => "Popup \"Do Not Ask Again\" selected".Tag(Root);
            public static string PopupOpened => "Popup opened".Tag(Root);
        }

        public static class Tutorial
        {
            private const string Root = "Tutorial";

            public static string TapCloseButton => "Tap Close Button".Tag(Root);

            /// <summary>
            /// Reads "Tutorial - Shown to user"; the next property reads "Tutorial - Dismissed by
            /// user interaction".
            /// </summary>
            public static string TutorialShownToUser => "Shown to user".Tag(Root);
            public static string TutorialDismissedByUserInteraction => "Dismissed by user interaction".Tag(Root);

            /// <summary>
            /// Title is a const whose nameof value is "Title", with no "Tutorial" prefix.
            /// </summary>
            public const string Title = nameof(Title);
        }

        public static class IVI
        {
            private const string Root = "IVI";

            /// <summary>
            /// Yields "IVI - Connected Bluetooth"; RensarenPowerGenerator.ConnectedBluetooth shares
            /// the label but starts with its own root.
            /// </summary>
            public static string ConnectedBluetooth => "Connected Bluetooth".Tag(Root);
            public static string DataSynced => "Data Synced".Tag(Root);
            public static string ItemSentToVehicle => "Item Sent To Vehicle".Tag(Root);

            /// <summary>
            /// Vin holds upper-case "VIN", so its text differs in case from the member name; Type
            /// holds "Type". Neither gets a prefix.
            /// </summary>
            public const string Vin = "VIN";
            public const string Type = "Type";
        }

        public static class Other
        {
            private const string Root = "Other";

            /// <summary>
            /// Gives "Other - Ride Recording".
            /// </summary>
            public static string RideRecording => "Ride Recording".Tag(Root);
            public static string WebViewSharedUrl => "Web View Shared URL".Tag(Root);
            public static string PushNotificationAccess => "Push Notification Access Request".Tag(Root);
            /// <summary>
            /// Action is a const whose nameof value is "Action", with no "Other" prefix.
            /// </summary>
            public const string Action = nameof(Action);
        }

        public static class HomePage
        {
            const string Root = "Home Page";

            public static string TapRecentTrackedRide => "Tap Recent Tracked Ride".Tag(Root);
            public static string TapRecentPlannedRoute => "Tap Recent Planned Route".Tag(Root);
            public static string TapAddBike => "Tap Add Bike".Tag(Root);
            public static string TapVehicleSelection => "Tap Vehicle Selection".Tag(Root);

            public static string TapTelemetryRefresh => "Tap Telemetry Refresh".Tag(Root);
            public static string TapMoreTelemetry => "Tap More Telemetry".Tag(Root);
            /// <summary>
            /// HomePage.TapDTC and VehicleHealth.TapDTC share the label "Tap DTC" but yield "Home
            /// Page - Tap DTC" and "Vehicle Health - Tap DTC".
            /// </summary>
            public static string TapDTC => "Tap DTC".Tag(Root);
            public static string TapNextService => "Tap Next Service".Tag(Root);
            public static string TapLocatorCard => "Tap Locator Card".Tag(Root);
            /// <summary>
            /// The label keeps its plus sign exactly: "Home Page - Tap RC+ Activate Card".
            /// </summary>
            public static string TapActivateCard => "Tap RC+ Activate Card".Tag(Root);
        }

        public static class IgnitionSecurity
        {
            const string Root = "Ignition Security";

            /// <summary>
            /// Each label here repeats the feature name after the root, giving "Ignition Security -
            /// Tap Ignition Security Home Page".
            /// </summary>
            public static string TapIgnitionSecurityHomePage => "Tap Ignition Security Home Page".Tag(Root);
            public static string IgnitionSecurityPinTapped => "Tap Ignition Security Pin".Tag(Root);
            public static string IgnitionSecurityBannerTapped => "Tap Ignition Security Banner".Tag(Root);
            public static string IgnitionSecurityBannerDismissed => "Dismiss Ignition Security Banner".Tag(Root);
            public static string IgnitionSecurityDialogAction => "Ignition Security Dialog Action".Tag(Root);
            public static string IgnitionSecurityPinRecovery => "Ignition Security Pin Recovery".Tag(Root);
        }

        public static class VehicleLocator
        {
            const string Root = "Vehicle Locator";

            /// <summary>
            /// Yields "Vehicle Locator - Tap Locator Pill".
            /// </summary>
            public static string TapLocatorPill => "Tap Locator Pill".Tag(Root);
            public static string TapVehicle => "Tap Vehicle".Tag(Root);
            public static string CloseVehicleDrawer => "Close Vehicle Drawer".Tag(Root);
        }

        public static class NotificationPreferences
        {
            const string Root = "Notification Preferences";

            /// <summary>
            /// The output is the root joined to this label exactly as typed, "Notification
            /// Preferences - " followed by it.
            /// </summary>
            public static string NotificationPrefChanged => "Notifidation Pref Changed".Tag(Root);
        }

        public static class VehicleHealth
        {
            const string Root = "Vehicle Health";

            public static string RefreshVehicleHealth => "Tap Refresh Vehicle Health".Tag(Root);
            public static string TapDTC => "Tap DTC".Tag(Root);
            public static string TapNextService => "Tap Next Service".Tag(Root);
            /// <summary>
            /// Produces "Vehicle Health - Tap BackButton", with the label's spacing unchanged.
            /// </summary>
            public static string TapBackButton => "Tap BackButton".Tag(Root);
        }

        public static class DiagnosticTroubleCodes
        {
            /// <summary>
            /// With the root "DTC", the members below read "DTC - DTC Drawer Opened", "DTC - DTC
            /// Opened" and "DTC - DTC Mark All Read".
            /// </summary>
            const string Root = "DTC";

            public static string DTCDrawerOpened => "DTC Drawer Opened".Tag(Root);
            /// <summary>
            /// The label differs from the member name: DTCTapped yields "DTC - DTC Opened".
            /// </summary>
            public static string DTCTapped => "DTC Opened".Tag(Root);
            public static string DTCMarkAllRead => "DTC Mark All Read".Tag(Root);
        }

        public static class SideMenu
        {
            const string Root = "Side Menu";

            /// <summary>
            /// Gives "Side Menu - Tap Side Menu Item".
            /// </summary>
            public static string TapSideMenuItem => "Tap Side Menu Item".Tag(Root);
        }

        public static class TabBarNavigation
        {
            /// <summary>
            /// The root differs from the class name, so TapHome yields "Bottom Navigation - Tap
            /// Home".
            /// </summary>
            const string Root = "Bottom Navigation";

            public static string TapHome => "Tap Home".Tag(Root);
            public static string TapGroupRide => "Tap Group Ride".Tag(Root);
            public static string TapMap => "Tap Map".Tag(Root);
            public static string TapRides => "Tap Rides".Tag(Root);
            public static string TapGarage => "Tap Garage".Tag(Root);
            public static string TapCommunity => "Tap Community".Tag(Root);
            public static string TapMore => "Tap More".Tag(Root);
        }

        public static class NonUIEvents
        {
            /// <summary>
            /// The root has no spaces, giving names such as "NonUIEvents - Sync Completed".
            /// </summary>
            const string Root = "NonUIEvents";

            public static string VehicleVinAdded => "Vehicle Vin Added".Tag(Root);
            public static string VehicleB1AccessoryAdded => "Vehicle B1 Accessory Added".Tag(Root);
            public static string SyncCompleted => "Sync Completed".Tag(Root);
            public static string SyncFailed => "Sync Failed".Tag(Root);
        }

        public static class AddVehiclePage
        {
            const string Root = "Add Vehicle Page";

            /// <summary>
            /// The expression spans two lines but is still a single getter: "Add Vehicle Page -
            /// Youth Vehicle Added Via BLE with Helmet Features".
            /// </summary>
            public static string YouthVehicleAddedViaBLEWithHelmetFeatures =>
                "Youth Vehicle Added Via BLE with Helmet Features".Tag(Root);
        }

        public static class EditRideRecordingPage
        {
            private const string Root = "Edit Ride Recording Page";

            /// <summary>
            /// Yields "Edit Ride Recording Page - Tap Change Ride Color".
            /// </summary>
            public static string TapChangeRideColor => "Tap Change Ride Color".Tag(Root);
        }

        #region Community

        public static class CommunityList
        {
            /// <summary>
            /// The root differs from the class name, so FavoriteItem reads "Activity List -
            /// Favorite Item".
            /// </summary>
            const string Root = "Activity List";

            public static string FavoriteItem => "Favorite Item".Tag(Root);
            public static string RemoveFavorite => "Remove Favorite".Tag(Root);
            public static string ShareItem => "Share Item".Tag(Root);
            /// <summary>
            /// Search and Filter use nameof, giving "Activity List - Search" and "Activity List -
            /// Filter".
            /// </summary>
            public static string Search => nameof(Search).Tag(Root);
            public static string Filter => nameof(Filter).Tag(Root);
            /// <summary>
            /// The label differs from the member name: "Activity List - Tap Plan Event".
            /// </summary>
            public static string TapCreateEvent => "Tap Plan Event".Tag(Root);
            public static string OpenItem => "Open Item".Tag(Root);
            public static string LikeItem => "Like Item".Tag(Root);
            public static string TapNewPost => "Tap New Post".Tag(Root);

        }

        public static class CommunityItem
        {
            const string Root = "Community Item Detail";

            /// <summary>
            /// FavoriteItem, UnFavoriteItem and RemoveFavorite carry three different labels, "Tap
            /// Favorite", "Tap un-favorite" and "Remove Favorite", so they form three separate
            /// events.
            /// </summary>
            public static string FavoriteItem => "Tap Favorite".Tag(Root);
            public static string UnFavoriteItem => "Tap un-favorite".Tag(Root);
            public static string LikeItem => "Tap Like".Tag(Root);
            public static string RemoveFavorite => "Remove Favorite".Tag(Root);
            public static string ShareItem => "Share Item".Tag(Root);
            /// <summary>
            /// Here and in CommunityItemChildDetail the label is "View 3D Flyover", while
            /// MapPage.TapAyvriPlayback uses "Tap Ayvri Playback"; only the label text decides the
            /// name.
            /// </summary>
            public static string TapAyvriPlayback => "View 3D Flyover".Tag(Root);
            public static string FinishCreatingEvent => "Finish Creating Event".Tag(Root);
            public static string ShowOnMap => "Show On Map".Tag(Root);
            public static string SubNavTap => "Sub-Nav Tap".Tag(Root);
            public static string TapEventUrl => "Tap Event URL".Tag(Root);
            public static string NavigateToEventStart => "Navigate to Event Start".Tag(Root);
            public static string RateItem => "Rate Item".Tag(Root);
            public static string TapMoreMenu => "Tap More Menu".Tag(Root);
            public static string TapMoreMenuItem => "Tap More Menu Item".Tag(Root);
            public static string TapChildItem => "Tap Child Item".Tag(Root);
        }

        public static class CommunityItemChildDetail
        {
            const string Root = "Community Item Child Detail";

            /// <summary>
            /// Shares labels with CommunityItem, but the root makes this "Community Item Child
            /// Detail - Tap Favorite".
            /// </summary>
            public static string FavoriteItem => "Tap Favorite".Tag(Root);
            public static string LikeItem => "Tap Like".Tag(Root);
            public static string ShareItem => "Share Item".Tag(Root);
            public static string TapAyvriPlayback => "View 3D Flyover".Tag(Root);
            public static string ShowOnMap => "Show On Map".Tag(Root);
            public static string SubNavTap => "Sub-Nav Tap".Tag(Root);
        }

        public static class CommunityExplorePage
        {
            const string Root = "Community Explore Page";

            public static string TapCategory => "Tap Category".Tag(Root);
            public static string OpenItem => "Open Item".Tag(Root);
            public static string LocationFilterAdded => "Location Filter Added".Tag(Root);
            public static string RideLengthFilterAdded => "Ride Length Filter Added".Tag(Root);
            public static string RatingFilterAdded => "Rating Filter Added".Tag(Root);
            public static string DateFilterAdded => "Date Filter Added".Tag(Root);
            public static string VehicleTypeFilterAdded => "Vehicle Type Filter Added".Tag(Root);
            /// <summary>
            /// Uses nameof, giving "Community Explore Page - Search", separate from
            /// CommunityList.Search.
            /// </summary>
            public static string Search => nameof(Search).Tag(Root);
        }

        public static class CommunityMyEventsPage
        {
            const string Root = "Community My Events Page";

            /// <summary>
            /// Gives "Community My Events Page - Tap Share".
            /// </summary>
            public static string TapShare => "Tap Share".Tag(Root);
            public static string TapCreate => "Tap Create".Tag(Root);
        }

        public static class CommunityMapDrawer
        {
            const string Root = "Community Map Drawer";

            /// <summary>
            /// Yields "Community Map Drawer - Tap Share".
            /// </summary>
            public static string TapShare => "Tap Share".Tag(Root);
            public static string TapLike => "Tap Like".Tag(Root);
            public static string TapFavorite => "Tap Favorite".Tag(Root);
            public static string TapDetails => "Tap Details".Tag(Root);
            public static string TapSaveACopy => "Tap Save a Copy".Tag(Root);
        }

        public static class CommunityNav
        {
            const string Root = "Community Nav";

            /// <summary>
            /// Gives "Community Nav - Navigate Community Tab".
            /// </summary>
            public static string NavigateCommunityTab => "Navigate Community Tab".Tag(Root);
        }

        public static class MoreMenu
        {
            const string Root = "More Menu";

            /// <summary>
            /// Shares the label "Tap Item" with SharePage.TappedItem, but reads "More Menu - Tap
            /// Item".
            /// </summary>
            public static string TapItem => "Tap Item".Tag(Root);
        }

        #endregion

        public static class RidePlanning
        {
            const string Root = "Ride Planning";

            /// <summary>
            /// The label is just "Save", so this yields "Ride Planning - Save".
            /// </summary>
            public static string TapRidePlanningItem => "Save".Tag(Root);
            public static string TapSnapToTrailsItem => "Toggle Snap To Trails".Tag(Root);
            public static string TapSnapToTrackedItem => "Toggle Snap To Tracked Rides".Tag(Root);

            /// <summary>
            /// These constants skip Tag and hold their text exactly. SwitchValue is a single
            /// literal containing a pipe; nothing in this class splits it.
            /// </summary>
            public const string NewEditValue = "New/Edit";
            public const string SwitchValue = "ON|OFF";
            public const string ValueAttribute = "value";
            public const string TypeAttribute = "type";
            public const string ItemNameAttribute = "item name";
            public const string ItemNameValue = "PlanRide";

            /// <summary>
            /// nameof gives "PlannedRide", a different text from ItemNameValue's "PlanRide".
            /// </summary>
            public const string PlannedRide = nameof(PlannedRide);
        }

        public static class LandAreas
        {
            /// <summary>
            /// This root is public, so callers can read "Land Areas" directly.
            /// </summary>
            public const string Root = "Land Areas";

            public static string TapLandAreasItem => "Tap Item".Tag(Root);
            /// <summary>
            /// Yields "Land Areas - Toggled". TypeAttribute below holds "type", the same text as
            /// RidePlanning.TypeAttribute, yet it is a separate constant.
            /// </summary>
            public static string Toggled => "Toggled".Tag(Root);

            public const string SwitchValue = "switch";
            public const string TypeAttribute = "type";
        }

        public static class RensarenPowerGenerator
        {
            /// <summary>
            /// Public root, so "Rensaren Power Generator" is visible to callers and prefixes all
            /// names in this class, for example "Rensaren Power Generator - Power On".
            /// </summary>
            public const string Root = "Rensaren Power Generator";
            /// <summary>
            /// Gives "Rensaren Power Generator - Added to garage".
            /// </summary>
            public static string Added => "Added to garage".Tag(Root);
            public static string ConnectedBluetooth => "Connected Bluetooth".Tag(Root);
            public static string DisconnectedBluetooth => "Disconnected Bluetooth".Tag(Root);

            /// <summary>
            /// Gives "Rensaren Power Generator - Power On"; PowerOff follows the same pattern.
            /// </summary>
            public static string PowerOn => "Power On".Tag(Root);
            public static string PowerOff => "Power Off".Tag(Root);

            /// <summary>
            /// The full name is "Rensaren Power Generator - GetKnownDevice failed to find P2500iEBT
            /// by device ID". The member name's underscore does not appear in the text.
            /// </summary>
            public static string P2500iEBT_GetKnownDeviceFailedToFindByID =>
                "GetKnownDevice failed to find P2500iEBT by device ID".Tag(Root);
        }

        public static class GroupMessaging
        {
            /// <summary>
            /// Public root, so callers can read "Group Messaging" directly.
            /// </summary>
            public const string Root = "Group Messaging";

            /// <summary>
            /// Uses nameof, giving "Group Messaging - Viewed".
            /// </summary>
            public static string Viewed => nameof(Viewed).Tag(Root);
        }

        public static class MaintentanceReminders
        {
            /// <summary>
            /// The root text, not the class name, forms the prefix, so every member here begins
            /// "Maintenance Reminders - ".
            /// </summary>
            public const string Root = "Maintenance Reminders";

            public static string HomeCardTapped => "Next Service Card Tapped".Tag(Root);
            public static string HomeGaugeTapped => "Next Service Card Tapped".Tag(Root);
            public static string VehicleHealthGaugeTapped => "Next Service Card Tapped".Tag(Root);
            /// <summary>
            /// Yields "Maintenance Reminders - Garage Maint Tab Selected".
            /// </summary>
            public static string GarageMaintTabSelected => "Garage Maint Tab Selected".Tag(Root);
            public static string GarageNextServiceTapped => "Garage Next Service Widget Selected".Tag(Root);
            public static string GarageMaintSchedulesTapped => "Garage Maint Schedules Tapped".Tag(Root);
            /// <summary>
            /// The label says "Tapped" where the member says Selected, and uses "Schedule" in the
            /// singular: "Maintenance Reminders - Maint Schedule Interval Tapped".
            /// </summary>
            public static string MaintSchedulesIntervalSelected => "Maint Schedule Interval Tapped".Tag(Root);
            public static string MaintSchedulesIntervalCollapsed => "Maint Schedules Interval Collapsed".Tag(Root);
            public static string MaintSchedulesIntervalCompleted => "Maint Schedules Interval Completed".Tag(Root);
            public static string MaintSchedulesIntervalCompletedCancel => "Maint Schedules Interval Completed Cancel".Tag(Root);
            /// <summary>
            /// Gives "Maintenance Reminders - Maint Schedules Interval Skipped".
            /// </summary>
            public static string MaintSchedulesIntervalSkipped => "Maint Schedules Interval Skipped".Tag(Root);
        }
    }
}
