/*
 * Converts between GPX XML and the app's planned-ride and waypoint models, in both directions, for
 * both the older model and the V2 feature-collection model. The import methods scan every
 * descendant by local name. Route points (rtept) become stops and track points (trkpt) become the
 * ride's path, whatever namespace the file uses, and coordinates are parsed through decimal with
 * the invariant culture. The export methods build one gpx root holding a single rte of rtept
 * children in the GPX namespace, save it to memory and return the bytes. The only thing the
 * methods share is the set of read-only name constants.
 */
#region

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.V2;
using DalleVik.Portable.Ivi.Dortabex.V2017;
using GeoCoordinate = DalleVik.Portable.Models.GeoCoordinate;
using PlannedRide = DalleVik.Portable.Models.PlannedRide;
using Waypoint = DalleVik.Portable.Models.Waypoint;

#endregion

namespace DalleVik.Portable
{
    public static class GpxHelper
    {
        /// <summary>
        /// Namespace given to every element the export methods create; the import methods ignore
        /// namespaces and match local names only.
        /// </summary>
        public static readonly XNamespace GpxNameSpace = (XNamespace)"http://www.topografix.com/GPX/1/1";
        /// <summary>
        /// Together with Gpxxsi below, declared on each exported gpx root as the xmlns:xsd and
        /// xmlns:xsi prefixes.
        /// </summary>
        public static readonly string Gpxxsd = "http://www.w3.org/2001/XMLSchema";
        public static readonly string Gpxxsi = "http://www.w3.org/2001/XMLSchema-instance";
        /// <summary>
        /// Attribute and element local names used by the import methods; the export methods spell
        /// the same names inline.
        /// </summary>
        private static readonly string GpxLat = "lat";
        private static readonly string GpxLon = "lon";
        private static readonly string GpxRoutePoint = "rtept";
        private static readonly string GpxTrackPoint = "trkpt";

        /// <summary>
        /// Builds an older-model ride in which each rtept, in document order, becomes a Waypoint
        /// and each trkpt a Positions entry. The ride name comes from routeObject.Description
        /// rather than from the GPX file. A file with no rtept or trkpt still yields a ride, with
        /// empty lists and no GeoCoordinate set.
        /// </summary>
        public static PlannedRide ConvertGPXToPlannedRide(XDocument document, SavedRoute routeObject)
        {
            PlannedRide RawBIKEDetail = new PlannedRide
            {
                Name = routeObject.Description ?? "Default Name",
                Description = string.Empty,
                AppSku = AppConfig.AppSku,
                Waypoints = new List<Waypoint>(),
            };

            // ToList snapshots the matches before the loop; matching by LocalName accepts rtept in
            // any namespace, including files that declare none.
            foreach (XElement xWaypoint in document.Descendants().Where(x => x.Name.LocalName.Equals(GpxHelper.GpxRoutePoint)).ToList())
            {
                // Only the text of the <name> child is used; an rtept without one gets an empty
                // name.
                string name = xWaypoint.Elements().FirstOrDefault(x => x.Name.LocalName.Equals("name"))?.Value ?? string.Empty;
                // Latitude and longitude go through decimal.Parse with the invariant culture, so
                // "59.5" reads the same under any device locale. A missing lat or lon attribute,
                // or a value in exponent form, throws and aborts the whole conversion.
                Waypoint waypoint = new Waypoint
                {
                    Name = name,
                    Description = string.Empty,
                    AppType = AppConfig.AppSku,
                    GeoCoordinate = new GeoCoordinate
                    {
                        Latitude = (double)decimal.Parse(xWaypoint.Attribute(GpxLat).Value, CultureInfo.InvariantCulture),
                        Longitude = (double)decimal.Parse(xWaypoint.Attribute(GpxLon).Value, CultureInfo.InvariantCulture),
                    },
                };

                RawBIKEDetail.Waypoints.Add(waypoint);
            }

            // The first route point, when there is one, sets the ride's own coordinate.
            var lastWaypoint = RawBIKEDetail.Waypoints.FirstOrDefault();
            if (lastWaypoint != null)
                RawBIKEDetail.GeoCoordinate = lastWaypoint.GeoCoordinate;
            // Now get the route track points
            var resultTrackPoints = document.Descendants().Where(x => x.Name.LocalName.Equals(GpxHelper.GpxTrackPoint)).ToList();

            // Track points keep document order, so Positions follows the path as written; trkpt
            // names and other children are dropped.
            var positions = new List<GeoCoordinate>();
            foreach (XElement trackPoint in resultTrackPoints)
            {
                var position = new GeoCoordinate()
                {
                    Latitude = (double)decimal.Parse(trackPoint.Attribute(GpxLat).Value, CultureInfo.InvariantCulture),
                    Longitude = (double)decimal.Parse(trackPoint.Attribute(GpxLon).Value, CultureInfo.InvariantCulture),
                };
                positions.Add(position);
            }

            // Assigned only once every trkpt has parsed; any parse failure throws out of the
            // method instead.
            RawBIKEDetail.Positions = positions;
            return RawBIKEDetail;
        }

        /// <summary>
        /// Same traversal as ConvertGPXToPlannedRide, but stops are added through
        /// FeatureCollection.AddStopFeature and the whole track becomes one planned-track feature.
        /// </summary>
        public static Models.V2.PlannedRide ConvertGPXToV2PlannedRide(XDocument document, SavedRoute routeObject)
        {
            Models.V2.PlannedRide RawBIKEDetail = new Models.V2.PlannedRide
            {
                Name = routeObject.Description ?? "Default Name",
                Description = string.Empty,
                AppSku = AppConfig.AppSku,
                FeatureCollection = new PlannedRideFeatureCollection(),
            };

            foreach (XElement xWaypoint in document.Descendants().Where(x => x.Name.LocalName.Equals(GpxHelper.GpxRoutePoint)).ToList())
            {
                string name = xWaypoint.Elements().FirstOrDefault(x => x.Name.LocalName.Equals("name"))?.Value ?? string.Empty;
                // Each rtept becomes a stop feature carrying its name, or an empty name when it
                // has no name child.
                RawBIKEDetail.FeatureCollection.AddStopFeature(
                    (double)decimal.Parse(xWaypoint.Attribute(GpxLat).Value, CultureInfo.InvariantCulture),
                    (double)decimal.Parse(xWaypoint.Attribute(GpxLon).Value, CultureInfo.InvariantCulture),
                    name: name);
            }

            // The ride's coordinate is taken from the first waypoint feature's geometry; the cast
            // requires that geometry to be a PlannedRidePointGeometry.
            var lastWaypoint = RawBIKEDetail.FeatureCollection.Waypoints.FirstOrDefault();
            if (lastWaypoint != null)
                RawBIKEDetail.GeoCoordinate = ((PlannedRidePointGeometry)lastWaypoint.Geometry).Coordinate;
            // Now get the route track points
            var resultTrackPoints = document.Descendants().Where(x => x.Name.LocalName.Equals(GpxHelper.GpxTrackPoint)).ToList();

            var positions = new List<GeoCoordinate>();
            foreach (XElement trackPoint in resultTrackPoints)
            {
                var position = new GeoCoordinate()
                {
                    Latitude = (double)decimal.Parse(trackPoint.Attribute(GpxLat).Value, CultureInfo.InvariantCulture),
                    Longitude = (double)decimal.Parse(trackPoint.Attribute(GpxLon).Value, CultureInfo.InvariantCulture),
                };
                positions.Add(position);
            }

            // Called even when no trkpt was found, so the collection then gets a track feature
            // with an empty coordinate list.
            RawBIKEDetail.FeatureCollection.AddPlannedTrackFeature(coordinates: positions);
            return RawBIKEDetail;
        }

        /// <summary>
        /// Reads only the first rtept in the document and names it after routeObject.Description;
        /// later points are ignored, and a document with no rtept makes First throw
        /// InvalidOperationException.
        /// </summary>
        public static Waypoint ConvertGPXToWaypoint(XDocument document, SavedRoute routeObject)
        {
            var waypoint = document.Descendants().Where(x => x.Name.LocalName.Equals(GpxHelper.GpxRoutePoint)).First();
            return new Waypoint
            {
                Name = routeObject.Description ?? "Default Name",
                Description = string.Empty,
                AppType = AppConfig.AppSku,
                GeoCoordinate = new GeoCoordinate
                {
                    Latitude = (double)decimal.Parse(waypoint.Attribute(GpxLat).Value, CultureInfo.InvariantCulture),
                    Longitude = (double)decimal.Parse(waypoint.Attribute(GpxLon).Value, CultureInfo.InvariantCulture),
                },
            };
        }

        /// <summary>
        /// Writes an older-model ride as one GPX route: the ride name first, or "New Route!" when
        /// it is null, then one rtept per Waypoint in list order. Positions are not written, so a
        /// ride exported and imported again comes back without its track.
        /// </summary>
        public static byte[] ConvertPlannedRideToGPX(PlannedRide plannedRide)
        {
            // Add the root element
            XDocument gpxDocuemnt = new XDocument();
            // XName.Get with the namespace string places each element in the GPX namespace, so the
            // saved root declares it as the default namespace.
            XElement gpxElement = new XElement(XName.Get("gpx", GpxNameSpace.ToString()));
            gpxElement.SetAttributeValue(XName.Get("xsd", XNamespace.Xmlns.ToString()), Gpxxsd);
            gpxElement.SetAttributeValue(XName.Get("xsi", XNamespace.Xmlns.ToString()), Gpxxsi);

            // Create a new route
            XElement rteElement = new XElement(XName.Get("rte", GpxNameSpace.ToString()));
            XElement nameElement = new XElement(XName.Get("name", GpxNameSpace.ToString()));
            nameElement.Value = plannedRide.Name ?? "New Route!";
            rteElement.Add(nameElement);

            // Add the Waypoints
            foreach (var point in plannedRide.Waypoints)
            {
                XElement rtePointElement = new XElement(XName.Get("rtept", GpxNameSpace.ToString()));
                XElement rteWaypointNameElement = new XElement(XName.Get("name", GpxNameSpace.ToString()));
                // A null Name marks a via point, which is written with a generated name and an
                // extensions block; named points keep their own name and get no extensions.
                if (point.Name == null)
                {
                    // Add Extensions Waypoint
                    XElement rtemode = new XElement(XName.Get("rtemode", GpxNameSpace.ToString()));
                    rtemode.Value = "1";
                    XElement destinationtype = new XElement(XName.Get("destinationtype", GpxNameSpace.ToString()));
                    destinationtype.Value = "1";

                    // Holds the two fixed-value children, placed after name inside the rtept.
                    XElement extensions = new XElement(XName.Get("extensions", GpxNameSpace.ToString()));
                    extensions.Add(rtemode);
                    extensions.Add(destinationtype);

                    // N3 rounds to three decimals with invariant separators, so latitude 59.91273
                    // and longitude 10.75 give the name "59.913, 10.750".
                    string lat = point.GeoCoordinate.Latitude.ToString("N3", CultureInfo.InvariantCulture);
                    string lon = point.GeoCoordinate.Longitude.ToString("N3", CultureInfo.InvariantCulture);
                    string coord = string.Format("{0}, {1}", lat, lon);
                    rteWaypointNameElement.SetValue(coord);
                    rtePointElement.Add(rteWaypointNameElement);
                    rtePointElement.Add(extensions);
                }
                else
                {
                    rteWaypointNameElement.SetValue(point.Name);
                    rtePointElement.Add(rteWaypointNameElement);
                }

                // The attributes are set from doubles, which LINQ to XML writes through
                // XmlConvert: culture-invariant and at full precision, unlike the rounded name.
                rtePointElement.SetAttributeValue("lat", point.GeoCoordinate.Latitude);
                rtePointElement.SetAttributeValue("lon", point.GeoCoordinate.Longitude);
                rteElement.Add(rtePointElement);
            }

            gpxElement.Add(rteElement);
            gpxDocuemnt.Add(gpxElement);

            // Save writes the document with an XML declaration into the memory stream; ToArray
            // copies the whole buffer into the returned array.
            var stream = new MemoryStream();
            gpxDocuemnt.Save(stream);
            stream.Seek(0, SeekOrigin.Begin);
            return stream.ToArray();
        }

        /// <summary>
        /// V2 counterpart that walks FeatureCollection.AllPoints in order and writes one rtept per
        /// point. Each point's Geometry is cast to PlannedRidePointGeometry, so a feature with
        /// another geometry type throws InvalidCastException.
        /// </summary>
        public static byte[] ConvertPlannedRideToGPX(Models.V2.PlannedRide plannedRide)
        {
            // Add the root element
            XDocument gpxDocuemnt = new XDocument();
            XElement gpxElement = new XElement(XName.Get("gpx", GpxNameSpace.ToString()));
            gpxElement.SetAttributeValue(XName.Get("xsd", XNamespace.Xmlns.ToString()), Gpxxsd);
            gpxElement.SetAttributeValue(XName.Get("xsi", XNamespace.Xmlns.ToString()), Gpxxsi);

            // Create a new route
            XElement rteElement = new XElement(XName.Get("rte", GpxNameSpace.ToString()));
            XElement nameElement = new XElement(XName.Get("name", GpxNameSpace.ToString())) { Value = plannedRide.Name ?? "New Route!" };
            rteElement.Add(nameElement);

            // Add the Waypoints
            foreach (var point in plannedRide.FeatureCollection.AllPoints)
            {
                XElement rtePointElement = new XElement(XName.Get("rtept", GpxNameSpace.ToString()));
                XElement rteWaypointNameElement = new XElement(XName.Get("name", GpxNameSpace.ToString()));
                // A point counts as a via point when its FeatureType string equals the Viapoint
                // enum member's name. It then gets a coordinate name and extensions, like the
                // null-named points of the older model.
                if (point.Properties.FeatureType == DalleVik.Portable.Models.V2.PlannedRideFeatureProperties.FeatureTypes.Viapoint.ToString())
                {
                    // Add Extensions Waypoint
                    XElement rtemode = new XElement(XName.Get("rtemode", GpxNameSpace.ToString())) { Value = "1" };
                    XElement destinationtype = new XElement(XName.Get("destinationtype", GpxNameSpace.ToString())) { Value = "1" };

                    XElement extensions = new XElement(XName.Get("extensions", GpxNameSpace.ToString()));
                    extensions.Add(rtemode);
                    extensions.Add(destinationtype);

                    string lat = ((DalleVik.Portable.Models.V2.PlannedRidePointGeometry)point.Geometry).Coordinate.Latitude.ToString("N3", CultureInfo.InvariantCulture);
                    string lon = ((DalleVik.Portable.Models.V2.PlannedRidePointGeometry)point.Geometry).Coordinate.Longitude.ToString("N3", CultureInfo.InvariantCulture);
                    string coord = string.Format("{0}, {1}", lat, lon);
                    rteWaypointNameElement.SetValue(coord);
                    rtePointElement.Add(rteWaypointNameElement);
                    rtePointElement.Add(extensions);
                }
                else
                {
                    string name = string.Empty;
                    // Other points are cast to PlannedRideFeatureWaypointProperties: null
                    // Properties give an empty name, while properties of another type make the
                    // cast throw.
                    if (((DalleVik.Portable.Models.V2.PlannedRideFeatureWaypointProperties)point.Properties)?.Name != null)
                    {
                        name = ((DalleVik.Portable.Models.V2.PlannedRideFeatureWaypointProperties)point.Properties).Name;
                    }

                    rteWaypointNameElement.SetValue(name);
                    rtePointElement.Add(rteWaypointNameElement);
                }

                rtePointElement.SetAttributeValue("lat", ((DalleVik.Portable.Models.V2.PlannedRidePointGeometry)point.Geometry).Coordinate.Latitude);
                rtePointElement.SetAttributeValue("lon", ((DalleVik.Portable.Models.V2.PlannedRidePointGeometry)point.Geometry).Coordinate.Longitude);
                rteElement.Add(rtePointElement);
            }

            gpxElement.Add(rteElement);
            gpxDocuemnt.Add(gpxElement);

            var stream = new MemoryStream();
            gpxDocuemnt.Save(stream);
            stream.Seek(0, SeekOrigin.Begin);
            return stream.ToArray();
        }

        /// <summary>
        /// Wraps one waypoint in a route of its own. Its Name is used both as the route name,
        /// falling back to "New Route!", and as the rtept name, falling back to empty. No
        /// extensions are written, even when Name is null.
        /// </summary>
        public static byte[] ConvertWaypointToGPX(Waypoint waypoint)
        {
            // Add the root element
            XDocument gpxDocuemnt = new XDocument();
            XElement gpxElement = new XElement(XName.Get("gpx", GpxNameSpace.ToString()));
            gpxElement.SetAttributeValue(XName.Get("xsd", XNamespace.Xmlns.ToString()), Gpxxsd);
            gpxElement.SetAttributeValue(XName.Get("xsi", XNamespace.Xmlns.ToString()), Gpxxsi);

            // Add Root Element
            XElement rteElement = new XElement(XName.Get("rte", GpxNameSpace.ToString()));
            XElement nameElement = new XElement(XName.Get("name", GpxNameSpace.ToString())) { Value = waypoint.Name ?? "New Route!" };
            rteElement.Add(nameElement);

            XElement rteWaypointNameElement = new XElement(XName.Get("name", GpxNameSpace.ToString()));
            rteWaypointNameElement.SetValue(waypoint.Name ?? string.Empty);
            XElement rtePointElement = new XElement(XName.Get("rtept", GpxNameSpace.ToString()));
            rtePointElement.Add(rteWaypointNameElement);

            rtePointElement.SetAttributeValue("lat", waypoint.GeoCoordinate.Latitude);
            rtePointElement.SetAttributeValue("lon", waypoint.GeoCoordinate.Longitude);
            rteElement.Add(rtePointElement); // Add Route Point

            gpxElement.Add(rteElement);

            var stream = new MemoryStream();
            // The root is attached only after the route is complete; nothing reaches the stream
            // until Save.
            gpxDocuemnt.Add(gpxElement);
            gpxDocuemnt.Save(stream);
            stream.Seek(0, SeekOrigin.Begin);
            return stream.ToArray();
        }
    }
}
