/*
 * Holds one rider's help-alert entry as plain auto-properties with no change tracking or JSON
 * names: id, rider identity, name, color and alert flag.
 */
using Newtonsoft.Json;
using PropertyChanged;
using DalleVik.Portable.Services;
using System;

namespace DalleVik.Portable.Models.GroupRide
{
    public class GroupRideAlert 
    {
        public Guid Id { get; set; }

        public string RiderId { get; set; }

        public string RiderName { get; set; }

        public EntityColor RiderColor { get; set; }

        public bool IsInHelpAlert { get; set; }
    }
}
