/*
 * Converts an area search result into a GeofenceSearch model. ConvertToGeofence copies SearchType
 * and ExtendedData when the base conversion returns a GeofenceSearch, the type CreateGeofence
 * produces. ToModel returns that object after an as-cast.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using DalleVik.Portable.Models.DTOs.Search;
using DalleVik.Portable.Models.Search;

namespace DalleVik.Portable.Models.DTOs.Search
{
    public class GeofenceSearchDto : GeofenceContainerDto, ISearchPropertiesDto
    {
        public SearchTypeEnum SearchType { get; set; }
        public string Name { get; set; }
        public IDictionary<string, object> ExtendedData { get; set; }

        public ISearchProperties ToModel(SearchGeometry searchGeometry)
        {
            // The as-cast yields null when the base result is not a GeofenceSearch. In that case
            // the geometry checks are skipped and null is returned.
            var geofenceSearch = ConvertToGeofence() as GeofenceSearch;
            if (geofenceSearch != null)
            {
                if (searchGeometry is SearchLineGeometry searchLineGeometry)
                {
                    var coordinateList = new List<double[]>();
                    for (var c = 0; c < searchLineGeometry.Coordinates.Count; c++)
                    {
                        coordinateList.Add(searchLineGeometry.Coordinates[c].ToArray());
                    }

                    var searchLineGeofenceCoordinates = new List<List<double[]>>
                    {
                        coordinateList
                    };
                }
                else if (searchGeometry is SearchPolygonGeometry searchPolygonGeometry)
                {
                    var coordinatesList = searchPolygonGeometry.Coordinates;
                }
            }

            return geofenceSearch;
        }

        public override Geofence ConvertToGeofence()
        {
            var geofence = base.ConvertToGeofence();
            if (geofence is GeofenceSearch geofenceSearch)
            {
                geofenceSearch.SearchType = SearchType;
                geofenceSearch.ExtendedData = ExtendedData;
            }

            return geofence;
        }

        /// <summary>
        /// Returns the GeofenceSearch subtype that ConvertToGeofence and ToModel test for. Any
        /// other instance gets none of the search fields.
        /// </summary>
        protected override Geofence CreateGeofence()
        {
            return new GeofenceSearch();
        }
    }
}
