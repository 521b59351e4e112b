/*
 * Holds the string names of maintenance interval states and the color keywords paired with some of
 * them.
 */
namespace DalleVik.Portable.Models.ConnectedVehicle
{
    public static class MaintenanceIntervalConsts
    {
        public const string InProgressState = "InProgress";
        public const string OverdueState = "Overdue";
        public const string CompletedState = "Completed";
        public const string SkippedState = "Skipped";
        public const string FutureState = "Future";
        public const string UnknownState = "Unknown";

        /// <summary>
        /// The in-progress and completed states share one color, and no color constant is defined
        /// here for the future or unknown states.
        /// </summary>
        public const string InProgressCompletedColor = "green";
        public const string OverdueWarningColor = "yellow";
        public const string SkippedColor = "gray";
    }
}
