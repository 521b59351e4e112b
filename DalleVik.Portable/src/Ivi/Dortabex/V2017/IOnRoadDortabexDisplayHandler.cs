/*
 * Extends the 2017 base handler and IIviWithGaugeData with planned rides. It pushes a named byte
 * array, lists the rides, and fetches one ride's GPX by its guid.
 */
using System.Xml.Linq;

using Prism.Events;


namespace DalleVik.Portable.Ivi.Dortabex.V2017
{
    public interface IOnRoadDortabexDisplayHandler : IDortabex2017IviHandlerBase, IIviWithGaugeData
    {
        bool PushPlannedRideToDisplay(byte[] stream, string name);
        RouteFile GetPlannedRidesListFromDisplay();
        XDocument GetWaypointOrPlannedRideGPXFromDisplay(string rideGuid);
    }
}
