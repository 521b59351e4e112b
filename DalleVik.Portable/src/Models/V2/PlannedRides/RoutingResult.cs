/*
 * Holds planned ride features from routing; Routes starts as an empty list rather than null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using DalleVik.Portable.Models.V2;

namespace DalleVik.Portable.Models.V2.PlannedRides
{
    public class RoutingResult
    {
        public List<PlannedRideFeature> Routes { get; set; } = new List<PlannedRideFeature>();
    }
}
