namespace DalleVik.Portable.Models
{
	/// <summary>
	/// Keys for navigation parameter sets. Each value equals its constant name. Lookups compare
	/// these strings, so no two constants may share a value.
	/// </summary>
	public static class NavParamKeys
	{
		// page identification
		public const string VehiclePolicy = "VehiclePolicy";
		public const string RiderId = "RiderId";
		public const string IsPresentedModally = "IsPresentedModally";

		// passed in values for initialized pages
		public const string SelectedVehicleId = "SelectedVehicleId";
		/// <summary>
		/// Distinct from SelectedVehicleId. A page reading one key does not see a value passed
		/// under the other.
		/// </summary>
		public const string SelectedVehicle = "SelectedVehicle";
		public const string SelectedGarageMemberId = "SelectedGarageMemberId";
		public const string VehicleToSelect = "VehicleToSelect";
		public const string PrivacyPageType = "PrivacyPageType";
		public const string VehiclePrivacySettings = "VehiclePrivacySettings";
		public const string IsSelectedGarageMemberDeleted = "IsSelectedGarageMemberDeleted";

		// For the EV battery popup
		public const string ImageUrl = "ImageUrl";
		public const string StatusText = "StatusText";
		public const string SubText = "SubText";
		public const string VehicleName = "VehicleName";
		public const string ActionButtons = "ActionButtons";

		// For Custom Dialog Page
		public const string PageTitle = "PageTitle";
		public const string PageText = "PageText";
		public const string BulletedTextCollection = "BulletedTextCollection";
		public const string NavigationType = "NavigationType";
		public const string NavigationTypeParameters = "NavigationTypeParameters";
		public const string IsNavigationModal = "IsNavigationModal";
		public const string IsNavigationRequired = "IsNavigationRequired";

		// for Reauth
		public const string BypassReauth = "BypassReauth";
		public const string VehicleVin = "VehicleVin";
		public const string HasOwner = "HasOwner";

		//for Geo Locator Error
		public const string ErrorMessageText = "ErrorMessageText";
		public const string ErrorIconSource = "ErrorIconSource";

		//for reauth power supply
		public const string ReauthContentType = "ReauthContentType";
		public const string ReauthContentTypeContext = "ReauthContentTypeContext";

		//for invite to group ride
		public const string GroupRideContact = "GroupRideContact";

		public const string ActiveGroup = "ActiveGroup";

		//for channel help alert
		public const string IsHelpAlertActivated = "IsHelpAlertActivated";
		public const string IsSendingHelpAlert = "IsSendingHelpAlert";
		public const string RequestNotificationPermission = "RequestNotificationPermission";

		public const string IsViewMode = "IsViewMode";

		// used for various prompts throughout the app to keep track of where a user is
		// in the app flow that kicked off a specific prompt
		public const string FromPageModelType = "FromPageModelType";

		public const string ShowOffBrandVehicles = "ShowOffBrandVehicles";

		public const string ConfirmText = "ConfirmText";
		public const string CancelText = "CancelText";
		public const string IconSource = "IconSource";
		public const string IconScale = "IconScale";
		public const string ConfirmCommand = "ConfirmCommand";
		public const string CancelCommand = "CancelCommand";

		// for Add/Edit Maintenance Records
		public const string MaintenanceRecordParameters = "MaintenanceRecordParameters";

		// for Offline Ignition Security Settings Update
		public const string UpdateIgnitionSecurity = "UpdateIgnitionSecurity";
		/// <summary>
		/// Distinct from UpdateIgnitionSecurity, so each key must be set on its own.
		/// </summary>
		public const string IgnitionSecurityIsPendingOn = "IgnitionSecurityIsPendingOn";
		public const string VehicleModelId = "VehicleModelId";

		// Installation Instructions
		public const string LinkLabelText = "LinkLabelText";
		public const string LinkLabelUrl = "LinkLabelUrl";
	}
}
