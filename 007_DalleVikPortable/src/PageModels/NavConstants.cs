namespace DalleVik.Portable.PageModels
{
    /// <summary>
    /// Navigation parameter keys; each key is its own name.
    /// </summary>
    public static class NavConstants
    {
        public const string IgnitionSecurityIsPendingOn = nameof(IgnitionSecurityIsPendingOn);
        public const string NavigationType = nameof(NavigationType);
        public const string NavigationTypeParameters = nameof(NavigationTypeParameters);
        public const string PageTitle = nameof(PageTitle);
        public const string ReauthContentType = nameof(ReauthContentType);
        public const string ReauthContentTypeContext = nameof(ReauthContentTypeContext);
        public const string RequestNotificationPermission = nameof(RequestNotificationPermission);
        public const string RiderId = nameof(RiderId);
        public const string SelectedVehicle = nameof(SelectedVehicle);
        public const string SelectedVehicleId = nameof(SelectedVehicleId);
        public const string UpdateIgnitionSecurity = nameof(UpdateIgnitionSecurity);
        public const string VehiclePolicy = nameof(VehiclePolicy);
        public const string VehicleVin = nameof(VehicleVin);
    }
}
