/*
 * Plain holder of a location query's parameters, with no logic and no defaults.
 */
using System;

namespace DalleVik.Portable.Models.ConnectedVehicle
{
    public class ConnectedVehicleLocationRequest
    {
        public string Vin { get; set; }
        public int Count { get; set; }
        public DateTime? Since { get; set; }
        public bool Cached { get; set; }
    }
}
