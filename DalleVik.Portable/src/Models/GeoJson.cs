/*
 * Geometry helpers for map shapes. Polygon holds an ordered ring of coordinates; it can drop
 * near-duplicate neighbours and test whether its edges cross. PolyLineWithDistance pairs a path
 * with a length in meters. GeometryConverter is read-only: it picks a concrete GeometryDto
 * subclass from the JSON "type" field and lets the serializer fill it. TouchesItself runs
 * RemoveDuplicateCoordinates first, then treats longitude as X and latitude as Y on a plane.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DalleVik.Portable.Models
{
    public class Polygon
    {
        #region Constructors

        public Polygon(IEnumerable<GeoCoordinate> points)
        {
            // Copies the sequence into a new list, so later changes to the caller's collection do
            // not reach the polygon.
            Coordinates = new List<GeoCoordinate>(points);
        }

        public Polygon()
        {
            Coordinates = new List<GeoCoordinate>();
        }
        #endregion

        #region Public Properties

        public List<GeoCoordinate> Coordinates { get; private set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Removes duplicate coordinates.
        /// </summary>
        /// <returns>Polygon.</returns>
        public Polygon RemoveDuplicateCoordinates()
        {
            var polygon = new Polygon();
            // The result is always a new Polygon and the original is left untouched. Empty input
            // yields an empty polygon.
            if (Coordinates.Count() < 1)
            {
                return polygon;
            }
            GeoCoordinate previous;
            // Starting from the last coordinate treats the ring as closed. For [A,B,C,A], the
            // first A matches the trailing A and is dropped, B and C are kept, and the final A
            // differs from C and is kept, giving [B,C,A].
            previous = Coordinates.Last();
            foreach (var current in Coordinates)
            {
                // Drops a point lying within 0.001 m (1 mm) of the point just before it in the
                // original list, not the last point kept.
                if (new Position(previous).DistanceTo(current).Meters > 0.001)
                {
                    polygon.Coordinates.Add(current);
                }
                previous = current;
            }
            return polygon;
        }

        public bool TouchesItself()
        {
            var ps = RemoveDuplicateCoordinates().Coordinates.Select(p=>new Models.Graphics.PointD(p.Longitude,p.Latitude)).ToArray();
            var inter = new Models.Graphics.PointD();
            for (var i1 = 0; i1 < ps.Length; i1++)
            {
                var p1 = ps[i1];
                // The modulo wraps the last point back to the first, so the closing edge is tested
                // too.
                var p2 = ps[(i1 + 1)%ps.Length];
                // Zero-length segments have no direction to intersect with, so they are skipped.
                if (p1 == p2)
                {
                    continue;
                }
                // Offsets run from 2 to Length-2, which skips edge i1 itself and both edges that
                // share an endpoint with it. With four points only the opposite edge is tested;
                // with three or fewer the loop never runs and the result is false.
                for (var l = 2; l < ps.Length - 1; l++)
                {
                    var p3 = ps[(l + i1)%ps.Length];
                    var p4 = ps[(l + i1 + 1)%ps.Length];
                    if (p3 != p4 && Models.Graphics.PointD.TryFindIntersection(p1, p2, p3, p4, out inter))
                    {
                        return true;
                    }
                }

            }
            return false;
        }

        #endregion
    }

    public class PolyLineWithDistance
    {
        public PolyLineWithDistance()
        {
            Coordinates = new List<ILatLon>();
        }

        public List<ILatLon> Coordinates { get; set; }

        public double DistanceMeters { get; set; }
    }

    public class GeometryConverter : JsonConverter
    {
        #region Public Properties

        public override bool CanWrite => false;

        public override bool CanRead => true;

        #endregion

        #region Public Methods

        public override bool CanConvert(Type objectType)
        {
            // Only the exact GeometryDto type is claimed. Its subclasses are not handled by this
            // converter.
            return objectType == typeof(GeometryDto);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // CanWrite is false, so the serializer writes these objects with its default handling
            // and does not call this method.
            throw new InvalidOperationException("Use default serialization.");
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var item = JObject.Load(reader);

            GeometryDto target = null;

            // The type text is title-cased and then parsed case-insensitively, so "point" maps to
            // Point. A name with no matching member makes Enum.Parse throw ArgumentException.
            var geometryType = (GeometryDto.GeometryType)Enum.Parse(typeof(GeometryDto.GeometryType),
                                                                    item["type"].Value<string>().ToTitleCase(), true);
            switch (geometryType)
            {
                case GeometryDto.GeometryType.Point:
                    target = new PointGeometryDto();
                    break;
                case GeometryDto.GeometryType.LineString:
                    target = new LineStringGeometryDto();
                    break;
                case GeometryDto.GeometryType.Polygon:
                    target = new PolygonGeometryDto();
                    break;
            }

            // JObject.Load has already consumed the original reader, so a fresh reader over the
            // loaded object feeds Populate for the chosen subclass.
            serializer.Populate(item.CreateReader(), target);
            return target;
        }

        #endregion
    }
}
