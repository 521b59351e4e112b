/*
 * Converts a public waypoint search result into a PublicWaypointSearch model. The ToPublicWaypoint
 * override adds search type, extended data, and an asset pair of search type and tag name. ToModel
 * sets the position from a point geometry.
 */
using System.Collections.Generic;
using DalleVik.Portable.Models.Dto.V2;
using DalleVik.Portable.Models.Search;

namespace DalleVik.Portable.Models.DTOs.Search
{
    public class PublicWaypointSearchDto : PublicWaypointDto, ISearchPropertiesDto
    {
        public SearchTypeEnum SearchType { get; set; }
        public IDictionary<string, object> ExtendedData { get; set; }

        public ISearchProperties ToModel(SearchGeometry searchGeometry)
        {
            // The as-cast gives null when the conversion does not produce a PublicWaypointSearch,
            // and the position step is then skipped.
            var model = ConvertToPublicWaypoint() as PublicWaypointSearch;
            if (searchGeometry is SearchPointGeometry searchPointGeometry && model != null)
            {
                model.GeoCoordinate = new GeoCoordinate(searchPointGeometry.Latitude, searchPointGeometry.Longitude);
            }

            return model;
        }

        protected override PublicWaypoint ToPublicWaypoint(PublicWaypoint publicWaypoint)
        {
            var pointOfInterest = base.ToPublicWaypoint(publicWaypoint);
            if (pointOfInterest is PublicWaypointSearch publicWaypointSearch)
            {
                publicWaypointSearch.SearchType = SearchType;
                publicWaypointSearch.ExtendedData = ExtendedData;
                publicWaypointSearch.AssetsData =
                    new KeyValuePair<SearchTypeEnum, string>(SearchType, ConvertToWaypointTypeIcon());
            }

            return pointOfInterest;
        }

        protected override PublicWaypoint CreatePublicWaypoint()
        {
            return new PublicWaypointSearch();
        }

        /// <summary>
        /// Keeps only the name of the last tag, so tags X then Y give Y's name. Null or empty Tags
        /// give an empty string.
        /// </summary>
        protected string ConvertToWaypointTypeIcon()
        {
            string waypointIcon = string.Empty;
            if (Tags != null)
            {
                foreach (WaypointType tag in Tags)
                {
                    waypointIcon = tag.ToString();
                }
            }
            return waypointIcon;
        }
    }
}
