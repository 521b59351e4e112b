/*
 * Reports whether the satellite map is shown and raises an event when that changes.
 */
using System;

namespace DalleVik.Portable.PageModels
{
    public interface IShowSatelliteFeed
    {
        event EventHandler<bool> ShowSatelliteMapChanged;

        bool ShowSatelliteMap { get; }
    }
}
