/*
 * Position extended with a time. The constructor passes latitude and longitude to the base
 * Position and stores the given DateTime unchanged.
 */
using System;
using Newtonsoft.Json;
using DalleVik.Portable.Attributes;
using DalleVik.Portable.Models.DTOs.TrailApi;

namespace DalleVik.Portable.Models.GroupRide
{
    /// <summary>
    /// Represents a position with time
    /// </summary>
    public class TimeStampedPosition : Position
    {
        public TimeStampedPosition(double latitude, double longitude, DateTime dateTime) : base(latitude, longitude)
        {
            Time = dateTime;
        }

        public DateTime Time { get; set; }
    }
}
