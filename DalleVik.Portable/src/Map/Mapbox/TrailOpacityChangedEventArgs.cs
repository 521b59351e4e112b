using System;

namespace DalleVik.Portable.Map.Mapbox
{
    /// <summary>
    /// Which trails a trail layer shows opaque: those of VehicleClassCode, all ORV trails, or (for designated trails) partial opacity.
    /// </summary>
    public class TrailOpacityChangedEventArgs : EventArgs
    {
        public string VehicleClassCode { get; set; }

        public bool ShowAllORVTrailsInFullOpacity { get; set; }

        public bool ShowInPartialOpacity { get; set; }
    }
}
