/*
 * Finds points of interest inside a map bounding box, choosing between an online and an offline
 * source. StartPOISearch turns the box into a midpoint and radius and rejects boxes that are too
 * large. It then probes the online API host through the injected INetwork. If the host is
 * reachable, it queries Factual for four categories; otherwise it passes the midpoint and radius
 * to the subclass's StartOfflinePOISearch. The result pairs the list with a flag telling which
 * source answered.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Linq;
using Splat;
using uri = System.Uri;
using DalleVik.Portable.Models;
using XLabs.Platform.Services;

namespace DalleVik.Portable.Services
{
    /// <summary>
    /// Base class for finding Points of interest along a given coordinate
    /// </summary>
    public abstract class POISearchServiceBase : IEnableLogger
    {
        private INetwork network;

        protected POISearchServiceBase(INetwork network)
        {
            this.network = network;
        }

        /// <summary>
        /// Starts the POI search.
        /// </summary>
        /// <returns>The POI search. True boolean indicates that the POIs are coming from an online source.</returns>
        /// <param name="southWest">South west.</param>
        /// <param name="northEast">North east.</param>
        public async Task<Tuple<List<PointOfInterest>,bool>> StartPOISearch(GeoCoordinate southWest, GeoCoordinate northEast)
        {
            List<PointOfInterest> poiList;
            bool onlineSource = false;

            // The radius is the distance from the south-west corner to the centre, half the box
            // diagonal. That circle covers the whole box, so the offline search sees every corner.
            var midPoint = southWest.Inbetween(northEast);
            var searchRadiusMeters = Convert.ToInt32(southWest.DistanceInMeters(midPoint));

            // For example, a box whose diagonal is 200 km gives a 100000 m radius and throws,
            // while a 150 km diagonal gives 75000 m and proceeds.
            if (searchRadiusMeters > 80000)
                throw new UserReadyException(GlobalAlert.PointOfInterestSearchTooLarge);

            //Check if we can reach the online endpoint
            var uri = new uri(AppConfig.FactualApiBaseUrl);
            // The probe gives up after 3 seconds; any failure to reach the host falls through to
            // the offline branch.
            if(await network.IsReachable(uri.DnsSafeHost, TimeSpan.FromSeconds(3)))
            {
                // Online POI Search
                poiList = await StartOnlinePOISearch(southWest, northEast);
                onlineSource = true;
            } else {
                this.Log().Info("Unable to reach online POI endpoint - will be using offline POIs");

                poiList = await StartOfflinePOISearch(midPoint, searchRadiusMeters);
            }

            return new Tuple<List<PointOfInterest>, bool>(poiList, onlineSource);
        }
        /// <summary>
        /// Subclasses search around a centre and radius in metres instead of a box.
        /// </summary>
        public abstract Task<List<PointOfInterest>> StartOfflinePOISearch(GeoCoordinate coordinate, int searchRadiusMeters);
        /// <summary>
        /// The corners map to the box edges: north is the north-east latitude, west the south-west
        /// longitude, south the south-west latitude, and east the north-east longitude.
        /// </summary>
        public async Task<List<PointOfInterest>> StartOnlinePOISearch(GeoCoordinate southWest, GeoCoordinate northEast)
        {
            var poiList = await StartPOISearchFactual(northEast.Latitude,
                                                      southWest.Longitude,
                                                      southWest.Latitude,
                                                      northEast.Longitude
            );
            return poiList;
        }
        public async Task<List<PointOfInterest>> StartPOISearchFactual(double north, double west, double south, double east)
        {
            var factual = new FactualServiceClient();
            var poiTypes = new POIType[]{ POIType.Lodging, POIType.Fuel, POIType.Food, POIType.Medical};
            List<Task<List<PointOfInterest>>> tasks = new List<Task<List<PointOfInterest>>>();

            // All four requests start before any is awaited, so they run concurrently.
            foreach(var poiType in poiTypes)
            {
                tasks.Add(factual.GetPlaces(north, west, south, east, poiType));
            }

            var poiList = new List<PointOfInterest>();
            // Results are appended in the order Lodging, Fuel, Food, Medical. An exception from
            // any awaited task propagates out, and lists already gathered are not returned.
            foreach(var task in tasks)
            {
                var rel = await task;
                poiList.AddRange(rel);
            }

            return poiList;
        }

        POIType ConvertPOIType(string category)
        {
            if (category == null)
                return POIType.Unknown;

            if (category.Contains("hotel"))
                return POIType.Lodging;

            if (category == "servicestations" ||
               category.Contains("fuel") ||
               category.Contains("gas"))
                return POIType.Fuel;

            if (category.Contains("food"))
                return POIType.Food;

            if (category == "emergencyrooms" ||
               category == "urgent_care")
                return POIType.Medical;

            return POIType.Unknown;
        }
    }
}
