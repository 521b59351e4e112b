/*
 * Tabs of the rides page. PlannedRides is zero and so is the default.
 */
namespace DalleVik.Portable.PageModels
{
    public enum RidesTabs
    {
        PlannedRides,
        RideRecordings,
        SavedPlaces,
        Collections,
        Areas
    }
}
