/*
 * Search hits for tracked rides, waypoints and trail systems. Each hit DTO inherits its entity's
 * DTO, so JSON fills the entity fields and the search fields together. ToModel converts the
 * entity, then SearchModel.From copies its properties by reflection into a fresh search model. It
 * then adds the search type and extra data, and for a point geometry, the coordinate.
 */
using System.Collections.Generic;
using System.Linq;
using DalleVik.Portable.Models.Dto.V1;
using DalleVik.Portable.Models.Dto.V2;
using DalleVik.Portable.Models.Search;

namespace DalleVik.Portable.Models.DTOs.Search
{
    /// <summary>Search results read as the entity's own DTO, then carried into its search model.</summary>
    public class TrackRideSearchDto : RideRecordingDto, ISearchPropertiesDto
    {
        public SearchTypeEnum SearchType { get; set; }
        public IDictionary<string, object> ExtendedData { get; set; }

        public ISearchProperties ToModel(SearchGeometry searchGeometry)
        {
            return SearchModel.From(ConvertToRideRecording(), new TrackRideSearch(), this, searchGeometry);
        }
    }

    public class WaypointSearchDto : WaypointDto, ISearchPropertiesDto
    {
        public SearchTypeEnum SearchType { get; set; }
        public IDictionary<string, object> ExtendedData { get; set; }

        public ISearchProperties ToModel(SearchGeometry searchGeometry)
        {
            return SearchModel.From(ConvertToWaypoint(), new WaypointSearch(), this, searchGeometry);
        }
    }

    public class TrailSystemSearchDto : TrailSystemDto, ISearchPropertiesDto
    {
        public SearchTypeEnum SearchType { get; set; }
        public IDictionary<string, object> ExtendedData { get; set; }

        public ISearchProperties ToModel(SearchGeometry searchGeometry)
        {
            return SearchModel.From(ConvertToTrailSystem(), new TrailSystemSearch(), this, searchGeometry);
        }
    }

    internal static class SearchModel
    {
        /// <summary>Copies the public read-write properties of model's type into target, then the search data.</summary>
        public static T From<T>(object model, T target, ISearchPropertiesDto dto, SearchGeometry geometry) where T : ModelWithLocation, ISearchProperties
        {
            // A null model skips the copy, but the search fields are still set.
            if (model != null)
            {
                // A property is copied only when its declaring type is T or a base of T, so
                // SetValue on target works; properties that model's type adds beyond T are
                // skipped. E.g. a property declared on Waypoint is copied into WaypointSearch only
                // if WaypointSearch derives from Waypoint.
                foreach (var property in model.GetType().GetProperties().Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0 && p.DeclaringType.IsAssignableFrom(typeof(T))))
                {
                    property.SetValue(target, property.GetValue(model));
                }
            }

            // Set after the copy, so the DTO's search data replaces any same-named copied values.
            target.SearchType = dto.SearchType;
            target.ExtendedData = dto.ExtendedData;
            // Only a point geometry sets GeoCoordinate, overriding the copied value; any other
            // geometry keeps whatever the copy brought.
            if (geometry is SearchPointGeometry point)
            {
                target.GeoCoordinate = new GeoCoordinate(point.Latitude, point.Longitude);
            }

            return target;
        }
    }
}
