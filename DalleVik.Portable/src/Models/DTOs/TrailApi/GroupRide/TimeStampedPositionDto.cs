using System;

namespace DalleVik.Portable.Models.DTOs.TrailApi.GroupRide
{
    /// <summary>A breadcrumb position with the time it was taken.</summary>
    public class TimeStampedPositionDto
    {
        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public DateTime Time { get; set; }
    }
}
