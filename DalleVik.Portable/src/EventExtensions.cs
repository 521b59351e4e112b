/*
 * An Event is valid with a name, a coordinate other than (0,0), a set start, and any end not
 * before the start, compared in UTC.
 */
using DalleVik.Portable.Models;
using System;

namespace DalleVik.Portable
{
    public static class EventExtensions
    {
        public static bool IsValid(this Event e)
        {
            return e.Name != null && !e.GeoCoordinate.Equals(new GeoCoordinate (0, 0)) && e.StartDate != DateTime.MinValue &&
                (e.EndDate != null ? e.StartDate.ToUniversalTime() <= e.EndDate.Value.ToUniversalTime() : true);
        }
    }
}
