/*
 * Lists the app-wide error, warning and confirmation messages. The members have no explicit
 * values, so each number follows declaration order, and inserting a member shifts the numbers of
 * every member after it.
 */
namespace DalleVik.Portable.Models
{
    /// <summary>The app-wide alerts, each shown by its display value.</summary>
    public enum GlobalAlert
    {
        ErrorTitle,
        NetworkConnectionNotAvailable,
        NetworkConnectionNotAvailableLoggingInAsGuest,
        GPSHasNoPosition,
        GPSNeedsAccessToLocationServices,
        LocationStale,
        DealerServiceError,
        GeofenceCannotCrossItself,
        GeofencePointLimitReached,
        GeofencePointLimitApproaching,
        TrackerServiceLocateRiderOnMapError,
        TrackerServiceProfileSaveError,
        TrackerServiceProfileUpdateError,
        PointOfInterestSearchTooLarge,
        PlannedRideLoadError,
        ConfirmLogoutDialogTitle,
        ConfirmLogoutDialogPrompt,
        ConfirmLogoutWithoutSyncDialogPrompt,
        CannotLogoutWhileOfflineTitle,
        CannotLogoutWhileOfflineMessage
    }
}
