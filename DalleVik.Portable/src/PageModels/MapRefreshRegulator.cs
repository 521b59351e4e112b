/*
 * Decides whether a map should be redrawn by comparing each new center, zoom and tilt against the
 * state recorded at the last approved refresh. It returns true once any of these has moved by at
 * least its tolerance.
 */
using System;

using DalleVik.Portable.Models;

namespace DalleVik.Portable.PageModels
{
    /// <summary>
    /// Listens to incoming updates of the map center and determines when it's time to update the map
    /// </summary>
    public class MapRefreshRegulator
    {
        private readonly double latLonTolerance;
        private readonly float zoomTolerance;
        private readonly float tiltTolerance;

        private ILatLon lastUpdateCenterMap;
        private float lastUpdateZoom;
        private float lastUpdateTilt;

        public MapRefreshRegulator(double latLonTolerance, float zoomTolerance, float tiltTolerance)
        {
            this.latLonTolerance = latLonTolerance;
            this.zoomTolerance = zoomTolerance;
            this.tiltTolerance = tiltTolerance;
        }

        public MapRefreshRegulator() : this(0.02, 0.001f, 0.001f) { }

        public bool ShouldUpdateMap(ILatLon currentCenter, float currentZoom, float currentTilt = 0)
        {
            // A null center always approves a refresh but records nothing, so the next comparison
            // still uses the earlier state.
            if (currentCenter == null) return true;

            if (lastUpdateCenterMap == null)
            {
                RecordMapState(currentCenter, currentZoom, currentTilt);
                return true;
            }

            // Each axis is checked on its own with >=. With the default 0.02 tolerance, a latitude
            // move from 10.00 to 10.015 is ignored, while a move from 10.00 to 10.02 triggers a
            // refresh.
            bool shouldUpdate = (Math.Abs(lastUpdateCenterMap.Longitude - currentCenter.Longitude) >= latLonTolerance)
                     || (Math.Abs(lastUpdateCenterMap.Latitude - currentCenter.Latitude) >= latLonTolerance)
                     || (Math.Abs(lastUpdateZoom - currentZoom) >= zoomTolerance)
                     || (Math.Abs(lastUpdateTilt - currentTilt)>=tiltTolerance);

            // State is recorded only on approval, so small drifts add up: two moves of 0.01
            // trigger on the second.
            if (shouldUpdate)
                RecordMapState(currentCenter, currentZoom, currentTilt);

            return shouldUpdate;
        }
        
        private void RecordMapState(ILatLon centerOfCurrentView, float currentZoom, float currentTilt)
        {
            lastUpdateCenterMap = centerOfCurrentView;
            lastUpdateZoom = currentZoom;
            lastUpdateTilt = currentTilt;
        }
    }
}
