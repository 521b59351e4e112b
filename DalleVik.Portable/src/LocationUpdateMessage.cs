/*
 * Holds one location update whose optional parts may each be missing.
 */
using System;
using DalleVik.Portable.Models;

namespace DalleVik.Portable
{
    public class LocationUpdateMessage
    {
        public DateTime? Timestamp { get; set; }
        public Position Position { get; set; }
        public Angle? Angle { get; set; }
        public Speed? Speed { get; set; }
        /// <summary>
        /// Null without a Position; otherwise rebuilt from its latitude and longitude on every
        /// read.
        /// </summary>
        public GeoCoordinate? GeoCoordinate => this.Position == null ? (GeoCoordinate?)null : new GeoCoordinate(this.Position.Latitude, this.Position.Longitude);
    }
}
