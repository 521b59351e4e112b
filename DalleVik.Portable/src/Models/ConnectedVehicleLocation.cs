/*
 * A location sample that adds a bearing and a recorded Time to Position.
 */
using Newtonsoft.Json;

namespace DalleVik.Portable.Models
{
    public class ConnectedVehicleLocation : Position, IConnectedLocation, ILatLon
    {
        public int Bearing { get; set; }
        public System.DateTime Time { get; set; }
    }
}
