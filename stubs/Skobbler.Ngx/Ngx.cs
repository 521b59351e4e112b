// Stands in for the Skobbler map SDK's core, positioner and trail (Skobbler.Ngx, .Positioner, .Trail): coordinates, POI categories, distance units, the GPS position the maps follow and the trail it logs.
using System;
using System.Collections.Generic;

namespace Skobbler.Ngx
{
    public class SKCoordinate
    {
        public SKCoordinate(double longitude, double latitude) { Longitude = longitude; Latitude = latitude; }
        public double Longitude { get; set; }
        public double Latitude { get; set; }
        public override string ToString() => $"{Latitude:0.#####} {Longitude:0.#####}";
    }

    public class SKCategories
    {
        public enum SKPOICategory
        {
            SkpoiCategoryRestaurant, SkpoiCategoryLodging, SkpoiCategoryFuel, SkpoiCategoryHospital, SkpoiCategoryOffice,
            SkpoiCategoryGarden, SkpoiCategoryMovieRental, SkpoiCategoryZoo, SkpoiCategoryConfectionary, SkpoiCategoryClocks,
            SkpoiCategoryButcher, SkpoiCategoryChemist, SkpoiCategoryHearingAids, SkpoiCategoryWine, SkpoiCategoryRecycling,
        }
    }

    public class SKMaps
    {
        public enum SKDistanceUnitType { DistanceUnitKilometerMeters, DistanceUnitMilesYards }
    }
}

namespace Skobbler.Ngx.Positioner
{
    public class SKPosition
    {
        public SKPosition(double longitude, double latitude) { Coordinate = new SKCoordinate(longitude, latitude); }
        public SKCoordinate Coordinate { get; }
    }

    /// <summary>The GPS position given to the SDK; the maps and the trail follow it.</summary>
    public sealed class SKPositionerManager
    {
        public static SKPositionerManager Instance { get; } = new SKPositionerManager();
        public SKPosition CurrentGPSPosition { get; private set; }
        internal event Action<SKPosition> PositionReported;

        public void ReportNewGPSPosition(SKPosition position)
        {
            CurrentGPSPosition = position;
            PositionReported?.Invoke(position);
        }
    }
}

namespace Skobbler.Ngx.Trail
{
    public class SKTrailType
    {
        public float[] Color { get; private set; }
        public void SetColor(float[] color) => Color = color;
        public bool Dotted { get; set; }
        public int Size { get; set; }
    }

    /// <summary>The trail of GPS positions, logged while logging is on.</summary>
    public sealed class SKTrailManager
    {
        public static SKTrailManager Instance { get; } = new SKTrailManager();
        readonly List<SKCoordinate> points = new List<SKCoordinate>();

        SKTrailManager() { Positioner.SKPositionerManager.Instance.PositionReported += p => { if (LogTrail) points.Add(p.Coordinate); }; }

        public IReadOnlyList<SKCoordinate> Points => points;
        /// <summary>
        /// Only stored, so no trail is drawn, unlike Skobbler, which shows the logged trail on the
        /// map.
        /// </summary>
        public bool ShowTrail { get; private set; }
        public bool LogTrail { get; private set; }
        public SKTrailType TrailType { get; set; }
        public void ClearTrail() => points.Clear();
        public void SetShowTrail(bool show) => ShowTrail = show;
        public void SetLogTrail(bool logTrail) => LogTrail = logTrail;
    }
}
