/*
 * Navigation targets an action can lead to, from the garage to check-in contacts.
 */
namespace DalleVik.Portable.PageModels
{
    public enum NavAction
    {
        Garage,
        TrackRide,
        NearbyDealers,
        GroupRide,
        CheckinContacts
    }
}
