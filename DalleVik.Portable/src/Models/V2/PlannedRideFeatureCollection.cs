using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace DalleVik.Portable.Models.V2
{
    /// <summary>
    /// PlannedRideFeatureCollection is a FeatureCollection that also contains Waypoints and Viapoints
    ///     - Waypoints - PlannedRideFeatures with Geometry PlannedRidePoint and Properties PlannedRideFeatureProperties with FeatureType of Waypoint
    ///     - Viapoints - PlannedRideFeatures with Geometry PlannedRidePoint and Properties PlannedRideFeatureProperties with FeatureType of Viapoint
    /// </summary>
    public class PlannedRideFeatureCollection : List<PlannedRideFeature>
    {
        /// <summary>
        /// This is both the default segment type and the value that triggers a length recomputation
        /// in GetDistanceBetweenWaypoints.
        /// </summary>
        private const string OffTrailSegment = "OffTrail";
        private bool showDebugOutput;

        public PlannedRideFeatureCollection()
        {
        }

        /// <summary>
        /// Building from a sequence goes straight to the List constructor, so the
        /// single-PlannedTrack check is not applied. Clone relies on this path too.
        /// </summary>
        public PlannedRideFeatureCollection(IEnumerable<PlannedRideFeature> collection) : base(collection)
        {
        }

        /// <summary>
        /// FeatureType is compared to the enum name as an exact string, so case or spelling
        /// differences leave a feature out of every query.
        /// </summary>
        public IEnumerable<PlannedRideFeature> Waypoints =>
            this.Where(a => a.Properties.FeatureType == PlannedRideFeatureProperties.FeatureTypes.Waypoint.ToString());
        public IEnumerable<PlannedRideFeature> Viapoints =>
            this.Where(a => a.Properties.FeatureType == PlannedRideFeatureProperties.FeatureTypes.Viapoint.ToString());
        public IEnumerable<PlannedRideFeature> AllPoints =>
            this.Where(a =>
                a.Properties.FeatureType == PlannedRideFeatureProperties.FeatureTypes.Viapoint.ToString() || a.Properties.FeatureType == PlannedRideFeatureProperties.FeatureTypes.Waypoint.ToString());
        /// <summary>
        /// This returns null when there is no PlannedTrack.
        /// </summary>
        public PlannedRideFeature PlannedTrackFeature =>
            this.FirstOrDefault(a => a.Properties.FeatureType == PlannedRideFeatureProperties.FeatureTypes.PlannedTrack.ToString());
        public IEnumerable<PlannedRideFeature> RouteSegments =>
            this.Where(a => a.Properties.FeatureType == PlannedRideFeatureProperties.FeatureTypes.RouteSegment.ToString());
        /// <summary>
        /// A PlannedTrack without geometry is left out, while RouteSegments are included whether or
        /// not they have geometry.
        /// </summary>
        public IEnumerable<PlannedRideFeature> RouteSegmentsOrPlannedTrackWithGeometry =>
            this.Where(a =>
                (a.Properties.FeatureType == PlannedRideFeatureProperties.FeatureTypes.PlannedTrack.ToString() &&
                 a.Geometry != null) || a.Properties.FeatureType == PlannedRideFeatureProperties.FeatureTypes.RouteSegment.ToString());
        /// <summary>
        /// Coordinates follow collection order, PlannedTrack points first when it leads the list.
        /// Every included feature's geometry is cast to a line string.
        /// </summary>
        public IEnumerable<ILatLon> AllLatLons =>
            this.Where(a =>
                    (a.Properties.FeatureType == PlannedRideFeatureProperties.FeatureTypes.PlannedTrack.ToString() &&
                     a.Geometry != null) || a.Properties.FeatureType == PlannedRideFeatureProperties.FeatureTypes.RouteSegment.ToString())
                .SelectMany(a => ((PlannedRideLineStringGeometry) a.Geometry).Coordinates.Cast<ILatLon>());
        #region Public Methods

        public PlannedRideFeatureCollection Clone()
        {
            return new PlannedRideFeatureCollection(this.Select(f => f.Clone()) ?? Enumerable.Empty<PlannedRideFeature>());
        }

        /// <summary>
        /// These members hide List&lt;T&gt; rather than override it. A call made through a
        /// List&lt;PlannedRideFeature&gt; or IList reference reaches the base method and skips the
        /// single-PlannedTrack check.
        /// </summary>
        public new void Add(PlannedRideFeature feature)
        {
            if (feature == null)
                throw new ArgumentNullException(nameof(feature));

            if (feature.Properties?.FeatureType == PlannedRideFeatureProperties.FeatureTypes.PlannedTrack.ToString())
            {
                // Trying to add another PlannedTrack feature?
                if (this.Any(a => a.Properties.FeatureType == PlannedRideFeatureProperties.FeatureTypes.PlannedTrack.ToString()))
                    throw new ArgumentException("feature", "Cannot add more than one PlannedTrack feature.");
            }

            base.Add(feature);
        }

        public new void AddRange(IEnumerable<PlannedRideFeature> collection)
        {
            if (collection == null)
                throw new ArgumentNullException(nameof(collection));

            // With a PlannedTrack already present, any PlannedTrack in the input throws. Without
            // one, the second PlannedTrack in the input throws.
            var plannedTrackFeaturesCount = this.Count(a => a.Properties.FeatureType == PlannedRideFeatureProperties.FeatureTypes.PlannedTrack.ToString());

            // Iterate the collection to validate it prior to inserting
            foreach (var feature in collection)
            {
                if (feature == null)
                    throw new ArgumentNullException(nameof(collection), "collection cannot have a null feature");

                if (feature.Properties?.FeatureType == PlannedRideFeatureProperties.FeatureTypes.PlannedTrack.ToString())
                {
                    if (plannedTrackFeaturesCount > 0)
                        throw new ArgumentException("feature", "Cannot add more than one PlannedTrack feature.");

                    // If our base collection didn't include a PlannedTrack, it counts as 1 after the first iteration
                    plannedTrackFeaturesCount++;
                }
            }

            // Pass the bad news...
            base.AddRange(collection);
        }

        public new void Insert(int index, PlannedRideFeature feature)
        {
            if (feature == null)
                throw new ArgumentNullException(nameof(feature));

            if (feature.Properties?.FeatureType == PlannedRideFeatureProperties.FeatureTypes.PlannedTrack.ToString())
            {
                // Trying to add another PlannedTrack feature?
                if (this.Any(a => a.Properties.FeatureType == PlannedRideFeatureProperties.FeatureTypes.PlannedTrack.ToString()))
                    throw new ArgumentException("feature", "Cannot add more than one PlannedTrack feature.");
            }

            base.Insert(index, feature);
        }

        public new void InsertRange(int index, IEnumerable<PlannedRideFeature> collection)
        {
            if (collection == null)
                throw new ArgumentNullException(nameof(collection));

            var plannedTrackFeaturesCount = this.Count(a => a.Properties.FeatureType == PlannedRideFeatureProperties.FeatureTypes.PlannedTrack.ToString());

            // Iterate the collection to validate it prior to inserting
            foreach (var feature in collection)
            {
                if (feature == null)
                    throw new ArgumentNullException(nameof(collection), "collection cannot have a null feature");

                if (feature.Properties?.FeatureType == PlannedRideFeatureProperties.FeatureTypes.PlannedTrack.ToString())
                {
                    if (plannedTrackFeaturesCount > 0)
                        throw new ArgumentException("feature", "Cannot add more than one PlannedTrack feature.");

                    // If our base collection didn't include a PlannedTrack, it counts as 1 after the first iteration
                    plannedTrackFeaturesCount++;
                }
            }

            // Pass the bad news...
            base.InsertRange(index, collection);
        }

        /// <summary>
        /// Attempt to find the Waypoints or Viapoints that anchor a sequence of latlons, from either a RouteSegment's geometry, or checking all the
        /// latlons in the collection from the PlannedTrack.
        /// </summary>
        /// <param name="latLons"></param>
        /// <returns></returns>
        public Tuple<FeatureCollectionElement, FeatureCollectionElement> FindAnchorsUsingPolylinePoints(IEnumerable<ILatLon> latLons)
        {
            Tuple<FeatureCollectionElement, FeatureCollectionElement> anchors = null;

            if (latLons != null)
            {
                var latLonsFound = false;
                var latLonsSegmentCount = 0;
                var diagCount = 0;
                // Count enumerates latLons a further time, so it is only done when debug output is
                // on.
                if (showDebugOutput)
                    diagCount = latLons.Count();

                // Find first RouteSegment, or use the whole PlannedTrack?
                foreach (var feature in this)
                {
                    // Only RouteSegment features are searched; the PlannedTrack geometry is never
                    // matched here.
                    if (feature.Properties.FeatureType == PlannedRideFeatureProperties.FeatureTypes.RouteSegment.ToString())
                    {
                        // Get this Segment's Geometry and enumerate to the first Geometry that matches the first point in the latLons
                        var lineStringGeometry = (PlannedRideLineStringGeometry)feature.Geometry;

                        // A fresh enumerator per segment means latLons is enumerated once for each
                        // RouteSegment tried, so it must yield the same points every time.
                        var latLonsEnumerator = latLons.GetEnumerator();
                        latLonsEnumerator.MoveNext();
                        var latLonsCurrent = latLonsEnumerator.Current;

                        // Matching restarts for each segment, so all latLons must fall within a
                        // single RouteSegment. They must appear there in the same order by
                        // equality, though other coordinates may sit between them.
                        latLonsFound = false;
                        var geometrySegmentCount = 0;
                        foreach (var coordinate in lineStringGeometry.Coordinates)
                        {
                            if (coordinate.Equals(latLonsCurrent))
                            {
                                geometrySegmentCount++;
                                if (showDebugOutput)
                                {
                                    Debug.WriteLine($"FindAnchorsUsingPolylinePoints: Found match at index {geometrySegmentCount}. Moving on to the next one...");
                                    Debug.WriteLine($"FindAnchorsUsingPolylinePoints: Found match at {Math.Round(latLonsCurrent.Latitude, 3)},{Math.Round(latLonsCurrent.Longitude, 3)}");
                                }

                                if (latLonsEnumerator.MoveNext())
                                    latLonsCurrent = latLonsEnumerator.Current;
                                else
                                {
                                    latLonsFound = true;
                                    break;
                                }
                            }
                        }

                        if (latLonsFound)
                        {
                            if (showDebugOutput)
                            {
                                Debug.WriteLine($"FindAnchorsUsingPolylinePoints: ALL MATCHED {geometrySegmentCount}/{diagCount}");
                            }
                            break;
                        }

                    }

                    // Every feature visited is counted, not only RouteSegments, and the break
                    // above skips this increment, so after a match this holds the matching
                    // segment's index in the whole collection.
                    latLonsSegmentCount++;
                }

                // If we successfully enumerated all the latLons passed it, then we know the Anchors for the Route Segment in the collection
                if (latLonsFound)
                {
                    var anchorTypes = new List<string>()
                        {   
                            PlannedRideFeatureProperties.FeatureTypes.Waypoint.ToString(),
                            PlannedRideFeatureProperties.FeatureTypes.Viapoint.ToString()
                        };

                    // Unlike FindAnchorsForIndex, the tuple is returned even when one side is
                    // null, for example when the matching segment comes before the first Waypoint
                    // or Viapoint.
                    var prevFeature = Previous(latLonsSegmentCount, anchorTypes);
                    var nextFeature = Next(latLonsSegmentCount, anchorTypes);
                    anchors = new Tuple<FeatureCollectionElement, FeatureCollectionElement>(prevFeature, nextFeature);


                    if (showDebugOutput)
                    {
                        Debug.WriteLine($"FindAnchorsUsingPolylinePoints: Found Matching RouteSegment at {latLonsSegmentCount}");
                        Debug.WriteLine($"FindAnchorsUsingPolylinePoints: Feature Collection Anchor 1: {prevFeature?.PositionInCollection} - {prevFeature?.Feature.Properties.FeatureType}");
                        Debug.WriteLine($"FindAnchorsUsingPolylinePoints: Feature Collection Anchor 2: {nextFeature?.PositionInCollection} - {nextFeature?.Feature.Properties.FeatureType}");
                    }
                }
                else
                {
                    if (showDebugOutput)
                        Debug.WriteLine($"FindAnchorsUsingPolylinePoints: Could not find a matching RouteSegment.");
                }
            }

            return anchors;
        }

        /// <summary>
        /// Note: Occurrence can be used to specify which index the feature could occur in the collection if it can be repeated.
        ///         For example, a form that populated the collection from Viapoints might have that broken up into occurrences.
        /// </summary>
        /// <param name="feature"></param>
        /// <param name="occurrence">1 based occurrence of a feature in the collection to find</param>
        /// <returns></returns>
        public Tuple<FeatureCollectionElement, FeatureCollectionElement> FindAnchorsUsingFeature(PlannedRideFeature feature, int occurrence = 1)
        {
            if (feature == null)
                throw new ArgumentNullException(nameof(feature));

            var featureIndex = FindFeatureIndex(feature, occurrence);
            return FindAnchorsForIndex(featureIndex);
        }

        public Tuple<FeatureCollectionElement, FeatureCollectionElement> FindAnchorsUsingFeatureId(Guid featureId, int occurrence = 1)
        {
            var featureIndex = FindFeatureIndex(featureId, occurrence);
            return FindAnchorsForIndex(featureIndex);
        }

        public Tuple<FeatureCollectionElement, FeatureCollectionElement> FindAnchorsForIndex(int featureIndex)
        {
            var anchorTypes = new List<string>()
            {
                PlannedRideFeatureProperties.FeatureTypes.Waypoint.ToString(),
                PlannedRideFeatureProperties.FeatureTypes.Viapoint.ToString()
            };

            var prevFeature = Previous(featureIndex, anchorTypes);
            var nextFeature = Next(featureIndex, anchorTypes);

            // Callers get both anchors or null. A featureIndex of -1, meaning not found, makes
            // Previous and Next return null, so this returns null.
            return prevFeature != null && nextFeature != null
                ? new Tuple<FeatureCollectionElement, FeatureCollectionElement> (prevFeature, nextFeature)
                : null;
        }

        /// <summary>
        /// Wipes out segments for a ControlPoint and prepares the PrevAnchor and PostAnchor Points of a RouteSegmentPreview object.
        /// </summary>
        /// <param name="controlPoint"></param>
        /// <returns></returns>
        public RouteSegmentPreview ClearSegmentsForControlPointAndConvertToPreview(PlannedRideFeature controlPoint)
        {
            if (controlPoint == null)
                throw new ArgumentNullException("feature");

            // Only the first occurrence of the control point is used.
            var featureIndex = FindFeatureIndex(controlPoint, 1);
            var anchorTypes = new List<string>()
            {
                PlannedRideFeatureProperties.FeatureTypes.Waypoint.ToString(),
                PlannedRideFeatureProperties.FeatureTypes.Viapoint.ToString()
            };

            var prevFeature = Previous(featureIndex, anchorTypes);
            var nextFeature = Next(featureIndex, anchorTypes);

            // Without a Waypoint or Viapoint on both sides nothing is removed and null is
            // returned.
            if (prevFeature != null && nextFeature != null)
            {
                // Collect up the route segments (for the FIRST Routing result between Waypoints) and "clear" (remove) it from the collection
                var routeSegmentPreview = new RouteSegmentPreview()
                {
                    RouteSegments = new List<DalleVik.Portable.Models.V2.PlannedRides.RoutingResult>()
                };

                // Collect the segments between the previous anchor and the ControlPoint
                var prevSegments = new DalleVik.Portable.Models.V2.PlannedRides.RoutingResult();
                // This copies every feature strictly between the anchor and the control point,
                // whatever its type. The anchors are the nearest Waypoint or Viapoint, so no such
                // point is copied.
                for (int i = prevFeature.PositionInCollection + 1; i < featureIndex; i++)
                {
                    prevSegments.Routes.Add(this[i]);
                }
                routeSegmentPreview.RouteSegments.Add(prevSegments);

                var nextSegments = new DalleVik.Portable.Models.V2.PlannedRides.RoutingResult();
                for (int i = featureIndex + 1; i < nextFeature.PositionInCollection; i++)
                {
                    nextSegments.Routes.Add(this[i]);
                }
                routeSegmentPreview.RouteSegments.Add(nextSegments);

                // We pass in the anchor points found here so that when building the RouteSegments list below
                // we will be starting from just before and stopping just after the ControlPoint we're about to remove
                ClearFeaturesBetweenIndices(prevFeature.PositionInCollection, nextFeature.PositionInCollection);

                // Put the ControlPoint back right after the previous anchor
                Insert(prevFeature.PositionInCollection + 1, controlPoint);

                // Return all that business so that a preview can be rendered
                return routeSegmentPreview;
            }

            return null;
        }

        public FeatureCollectionElement Previous(int startIndex, List<string> featureTypes)
        {
            // An out-of-range start returns null. The search never looks at startIndex itself,
            // only the features before it, and the nearest one wins.
            if (startIndex >= 0 && startIndex < this.Count)
            {
                for (int i = startIndex-1; i >= 0; --i)
                {
                    if (featureTypes.Any(f => f.Equals(this[i].Properties.FeatureType)))
                        return new FeatureCollectionElement(i, this[i]);
                }
            }

            return null;
        }
        public FeatureCollectionElement Next(int startIndex, List<string> featureTypes)
        {
            if (startIndex >= 0 && startIndex < this.Count)
            {
                // This searches forward from startIndex + 1 and returns the nearest match of any
                // listed type, or null.
                for (int i = startIndex + 1; i < Count; ++i)
                {
                    if (featureTypes.Any(f => f.Equals(this[i].Properties.FeatureType)))
                        return new FeatureCollectionElement(i, this[i]);
                }
            }

            return null;
        }

        /// <summary>
        /// Accepts a ControlPoint and a Result from the Mapbox Directions API which contains Route Segments for rendering.
        /// The returned Segments are inserted into the collection in their order (previous route to control point, and control
        /// point to next route).
        /// </summary>
        /// <param name="anchor1"></param>
        /// <param name="anchor2"></param>
        /// <param name="controlPoint"></param>
        /// <param name="routeSegmentResults"></param>
        public void InsertControlPointAndSegmentsBetweenAnchors(PlannedRideFeature anchor1, PlannedRideFeature anchor2, PlannedRideFeature controlPoint, IEnumerable<List<PlannedRideFeature>> routeSegmentResults)
        {
            // IndexOf returns the first equal entry. Both anchors must be present, and anchor1 is
            // expected to come before anchor2.
            var anchor1Index = IndexOf(anchor1);
            if (anchor1Index < 0)
                throw new ArgumentOutOfRangeException(nameof(anchor1), "Feature not found in collection.");

            var anchor2Index = IndexOf(anchor2);
            if (anchor2Index < 0)
                throw new ArgumentOutOfRangeException(nameof(anchor2), "Feature not found in collection.");

            InsertControlPointAndSegmentsBetweenAnchors(anchor1Index, anchor2Index, controlPoint, routeSegmentResults);
        }

        /// <summary>
        /// Accepts a ControlPoint and a Result from the Mapbox Directions API which contains Route Segments for rendering.
        /// The returned Segments are inserted into the collection in their order (previous route to control point, and control
        /// point to next route).
        /// </summary>
        /// <param name="anchor1Index"></param>
        /// <param name="anchor2Index"></param>
        /// <param name="controlPoint"></param>
        /// <param name="routeSegmentResults"></param>
        public void InsertControlPointAndSegmentsBetweenAnchors(int anchor1Index, int anchor2Index, PlannedRideFeature controlPoint, IEnumerable<List<PlannedRideFeature>> routeSegmentResults)
        {
            // Both indices must address existing features; their order is not checked.
            if (anchor1Index < 0 || anchor1Index >= Count)
                throw new ArgumentOutOfRangeException(nameof(anchor1Index), "Anchor Index out of range.");

            if (anchor2Index < 0 || anchor2Index >= Count)
                throw new ArgumentOutOfRangeException(nameof(anchor2Index), "Anchor Index out of range.");

            if (routeSegmentResults == null)
                throw new ArgumentNullException(nameof(routeSegmentResults), $"{nameof(routeSegmentResults)} cannot be null.");

            if (anchor1Index != anchor2Index + 1)
            {
                // Clear out the old anchor positions and contents between them prior to inserting new content
                ClearFeaturesBetweenIndices(anchor1Index, anchor2Index);
            }

            // If they're adjacent, we can just jump right to rendering it
            var index = anchor1Index + 1;

            // Note: We assume only two segments will ever be passed in back from the service? (if part of a collection)
            var enumerator = routeSegmentResults.GetEnumerator();
            // An empty result inserts nothing, not even the control point. A single result inserts
            // the first leg and the control point only, and any results after the second are
            // ignored.
            if (enumerator.MoveNext())
            {
                // First Leg
                foreach (var routingResultFeature in enumerator.Current)
                {
                    // This goes through the hiding Insert, so a PlannedTrack inside a leg throws
                    // partway through, after earlier features are already inserted.
                    Insert(index++, routingResultFeature);
                }

                // ControlPoint
                Insert(index++, controlPoint);

                // Second Leg
                if (enumerator.MoveNext())
                {
                    foreach (var routingResultFeature in enumerator.Current)
                    {
                        Insert(index++, routingResultFeature);
                    }
                }
            }
        }

        /// <summary>
        /// Updates the RouteSegment and ControlPoint in the collection by Removing the features from existing anchors
        /// and then adding the ControlPoint and Route Segments back to the collection.
        /// </summary>
        /// <param name="controlPoint"></param>
        /// <param name="routeSegmentResults"></param>
        public void UpdateSegmentsForExistingControlPoint(PlannedRideFeature controlPoint, IEnumerable<List<PlannedRideFeature>> routeSegmentResults)
        {
            /*
             * If we find anchor points now, we need to rebuild them from our updated features.
             */
            var anchorTuple = FindAnchorsUsingFeature(controlPoint);

            // The control point must be in the collection with a Waypoint or Viapoint on each
            // side, otherwise FindAnchorsUsingFeature returns null. Clearing between the anchors
            // removes the control point's old position and both old legs; the insert then puts it
            // back between the new legs.
            InsertControlPointAndSegmentsBetweenAnchors(
                    anchorTuple.Item1.PositionInCollection,
                    anchorTuple.Item2.PositionInCollection,
                    controlPoint,
                    routeSegmentResults);
        }

        /// <summary>
        /// Note this will clear all features including those which might not be Waypoints or Viapoints
        /// </summary>
        /// <param name="index"></param>
        public void ClearFeaturesBeforeIndex(int index)
        {
            if (index < 0 || index >= Count)
                throw new ArgumentOutOfRangeException(nameof(index));

            if (Count > 0)
            {
                var startIndex = 0;

                // Don't clear anything before the PlannedTrack feature
                if (this[0].Properties.FeatureType == PlannedRideFeatureProperties.FeatureTypes.PlannedTrack.ToString())
                    startIndex++;

                var count = index - startIndex;

                // An index of 0, or of 1 with a leading PlannedTrack, gives a count of 0 or less,
                // and nothing is removed.
                if (count > 0)
                    RemoveRange(startIndex, count);
            }
        }

        /// <summary>
        /// NOTE: This does NOT clear the start or end index features!
        /// Note this will clear all features including those which might not be Waypoints or Viapoints
        /// </summary>
        /// <param name="startIndex"></param>
        /// <param name="endIndex"></param>
        public void ClearFeaturesBetweenIndices(int startIndex, int endIndex)
        {
            if (startIndex < 0 || startIndex >= Count)
                throw new ArgumentOutOfRangeException(nameof(startIndex));

            if (endIndex < 0 || endIndex >= Count)
                throw new ArgumentOutOfRangeException(nameof(endIndex));

            // Both ends are kept. For example, start 2 and end 6 remove 3, 4 and 5. An endIndex at
            // or below startIndex + 1 removes nothing.
            var clearStart = startIndex + 1;
            var count = endIndex - clearStart;

            if (count > 0)
                RemoveRange(clearStart, count);
        }

        /// <summary>
        /// Note this will clear all features including those which might not be Waypoints or Viapoints
        /// </summary>
        /// <param name="index"></param>
        public void ClearFeaturesAfterIndex(int index)
        {
            if (index < 0 || index >= Count)
                throw new ArgumentOutOfRangeException(nameof(index));

            if (Count > 0)
            {
                // Everything after index is removed, including a PlannedTrack that sits later in
                // the list.
                var startIndex = index + 1;
                var count = Count - startIndex;

                RemoveRange(startIndex, count);
            }
        }

        public int FindFeatureIndex(PlannedRideFeature toFind, int occurrence = 1)
        {
            if (toFind == null)
                throw new ArgumentNullException(nameof(toFind));

            var index = -1;
            var currentOccurrence = 0;

            for (var i = 0; i < Count; i++)
            {
                var feature = this[i];
                // The first match by PlannedRideFeature.Equals counts toward the occurrence, so
                // duplicate entries of the same feature can be told apart by position.
                if (feature.Equals(toFind))
                {
                    currentOccurrence++;
                    // occurrence is 1-based; a value below 1 never matches, so -1 is returned.
                    if (currentOccurrence == occurrence)
                    {
                        index = i;
                        break;
                    }
                }
            }

            return index;
        }

        public int FindFeatureIndex(Guid featureId, int occurrence = 1)
        {
            var index = -1;
            var currentOccurrence = 0;

            for (var i = 0; i < Count; i++)
            {
                var feature = this[i];
                // Features with the same Id are counted in list order to find the requested
                // occurrence.
                if (feature.Properties.Id.Equals(featureId))
                {
                    currentOccurrence++;
                    if (currentOccurrence == occurrence)
                    {
                        index = i;
                        break;
                    }
                }
            }

            return index;
        }

        /// <summary>
        /// routeSegments may be enumerated up to four times, by Any, by both passes of InsertRange,
        /// and by Count. Null or empty input returns startIndex unchanged. For example, startIndex
        /// 3 with 2 segments returns 5.
        /// </summary>
        public int InsertSegmentsAndGetNextIndex(IEnumerable<PlannedRideFeature> routeSegments, int startIndex)
        {
            // Insert them into the collection
            if (routeSegments != null && routeSegments.Any())
            {
                if (showDebugOutput)
                    Debug.WriteLine($"InsertSegmentsAndGetNextIndex: Inserting Route Segments at Index {startIndex})");

                // InsertRange here is the hiding one, so a PlannedTrack among the segments throws
                // when one is already present.
                InsertRange(startIndex, routeSegments);
            }

            // Return position after everything we just inserted
            var nextIndex = startIndex + (routeSegments?.Count() ?? 0);

            if (showDebugOutput)
                Debug.WriteLine($"InsertSegmentsAndGetNextIndex: Next Index is {nextIndex})");

            return nextIndex;
        }

        public PlannedRideFeature AddPlannedTrackFeature(Guid? id = null, double? minElevation = null, double? maxElevation = null, 
            double? totalLengthInMeters = null, double? totalDurationInSeconds = null, double? averageElevation = null, string vehiclePerformanceProfile = null, 
            List<string> routingTrailTypes = null, List<GeoCoordinate> coordinates = null, IDictionary<string, JToken> extensionData = null)
        {
            var plannedTrack = CreatePlannedTrackFeature(id, minElevation, maxElevation, totalLengthInMeters, totalDurationInSeconds,
                averageElevation, vehiclePerformanceProfile, routingTrailTypes, coordinates, extensionData);

            // This is inserted at the front, where ClearFeaturesBeforeIndex looks for it. It
            // throws if a PlannedTrack already exists.
            Insert(0, plannedTrack);

            return plannedTrack;
        }

        /// <summary>
        /// Stops are appended at the end, after every existing feature.
        /// </summary>
        public PlannedRideFeature AddStopFeature(double latitude, double longitude, Guid? id = null, string name = null,
            string originalId = null, string originalType = null, IDictionary<string, JToken> extensionData = null)
        {
            var stop = CreateStopFeature(latitude, longitude, id, name, originalId, originalType, extensionData);
            
            this.Add(stop);

            return stop;
        }

        public PlannedRideFeature AddStopFeature(GeoCoordinate coordinate, Guid? id = null, string name = null,
            string originalId = null, string originalType = null, IDictionary<string, JToken> extensionData = null)
        {
            var stop = CreateStopFeature(coordinate, id, name, originalId, originalType, extensionData);

            this.Add(stop);

            return stop;
        }

        public PlannedRideFeature AddViapointFeature(double latitude, double longitude, Guid? id = null, IDictionary<string, JToken> extensionData = null)
        {
            var viaPoint = CreateViapointFeature(latitude, longitude, id, extensionData);

            Add(viaPoint);

            return viaPoint;
        }

        public PlannedRideFeature AddViapointFeature(GeoCoordinate coordinate, Guid? id = null, IDictionary<string, JToken> extensionData = null)
        {
            var viaPoint = CreateViapointFeature(coordinate, id, extensionData);

            Add(viaPoint);

            return viaPoint;
        }

        /// <summary>
        /// OffTrail is the default segment type, so GetDistanceBetweenWaypoints recomputes the
        /// length of such segments from their end points.
        /// </summary>
        public PlannedRideFeature AddRouteSegmentFeature(List<GeoCoordinate> coordinates, Guid? id = null, 
            bool snapToTrail = false, bool snapToRides = false, string segmentType = OffTrailSegment, double? lengthInMeters = null, 
            double? durationInSeconds = null, double? minElevation = null, double? maxElevation = null, double? averageElevation = null,
            IDictionary<string, JToken> extensionData = null)
        {
            var routeSegment = CreateRouteSegmentFeature(coordinates, id, snapToTrail, snapToRides, segmentType,
                lengthInMeters, durationInSeconds, minElevation, maxElevation, averageElevation, extensionData);

            Add(routeSegment);

            return routeSegment;
        }

        public double GetDistanceBetweenWaypoints(int waypointIndex)
        {
            var totalDistance = 0d;

            // Only the upper bound is checked; a negative index throws from the list indexer. Only
            // the single feature at that index is counted. A feature without segment properties
            // gives 0.
            if (waypointIndex < this.Count)
            {
                // Return the length in meters of segments leading up to a waypoint at index
                if (this[waypointIndex].Properties is PlannedRideFeatureSegmentProperties segmentProperties)
                {
                    // Check for OffTrail lengths that might not be set
                    if (segmentProperties.SegmentType == OffTrailSegment)
                    {
                        var routeSegmentGeometry = (PlannedRideLineStringGeometry) this[waypointIndex].Geometry;

                        // This overwrites any stored length with the straight-line distance
                        // between the first and last coordinates, changing the feature itself. A
                        // segment that loops back to its start gets 0. First() throws when the
                        // geometry has no coordinates.
                        segmentProperties.LengthInMeters =
                            routeSegmentGeometry.Coordinates.First().DistanceTo(routeSegmentGeometry.Coordinates.Last());
                    }

                    totalDistance += segmentProperties.LengthInMeters.GetValueOrDefault();
                }
            }

            return totalDistance;
        }
        #endregion

        #region Factory methods

        public static PlannedRideFeature CreatePlannedTrackFeature(Guid? id = null, double? minElevation = null, double? maxElevation = null,
            double? totalLengthInMeters = null, double? totalDurationInSeconds = null, double? averageElevation = null, string vehiclePerformanceProfile = null, 
            List<string> routingTrailTypes = null, List<GeoCoordinate> coordinates = null, IDictionary<string, JToken> extensionData = null)
        {
            var feature = new PlannedRideFeature()
            {
                Properties = new PlannedRideFeatureRouteProperties()
                {
                    Id = id ?? Guid.NewGuid(),
                    MinElevation = minElevation,
                    MaxElevation = maxElevation,
                    TotalLengthInMeters = totalLengthInMeters,
                    TotalDurationInSeconds = totalDurationInSeconds,
                    AverageElevation = averageElevation,
                    VehiclePerformanceProfile = vehiclePerformanceProfile,
                    RoutingTrailTypes = routingTrailTypes,
                    ExtensionData = extensionData
                }
            };

            // Without coordinates the geometry stays null, which keeps this PlannedTrack out of
            // RouteSegmentsOrPlannedTrackWithGeometry and AllLatLons.
            if (coordinates != null)
            {
                feature.Geometry = new PlannedRideLineStringGeometry()
                {
                    Coordinates = coordinates
                };
            }

            return feature;
        }

        public static PlannedRideFeature CreateStopFeature(double latitude, double longitude, Guid? id = null, string name = null, string originalId = null, string originalType = null, IDictionary<string, JToken> extensionData = null)
        {
            return CreateStopFeature(new GeoCoordinate(latitude, longitude), id, name, originalId, originalType, extensionData);
        }
        public static PlannedRideFeature CreateStopFeature(GeoCoordinate coordinate, Guid? id = null, string name = null, string originalId = null, string originalType = null, IDictionary<string, JToken> extensionData = null)
        {
            var stop = new PlannedRideFeature()
            {
                Geometry = new PlannedRidePointGeometry()
                {
                    Coordinate = coordinate
                },
                Properties = new PlannedRideFeatureWaypointProperties()
                {
                    Id = id ?? Guid.NewGuid(),
                    Name = name,
                    OriginalId = originalId,
                    OriginalType = originalType,
                    ExtensionData = extensionData
                }
            };

            return stop;
        }

        public static PlannedRideFeature CreateViapointFeature(double latitude, double longitude, Guid? id = null, IDictionary<string, JToken> extensionData = null)
        {
            return CreateViapointFeature(new GeoCoordinate() {Latitude = latitude, Longitude = longitude}, id, extensionData);
        }
        public static PlannedRideFeature CreateViapointFeature(GeoCoordinate coordinate, Guid? id = null, IDictionary<string, JToken> extensionData = null)
        {
            var viaPoint = new PlannedRideFeature()
            {
                Geometry = new PlannedRidePointGeometry()
                {
                    Coordinate = coordinate
                },
                Properties = new PlannedRideFeatureProperties
                {
                    FeatureType = PlannedRideFeatureProperties.FeatureTypes.Viapoint.ToString(),
                    Id = id ?? Guid.NewGuid(),
                    ExtensionData = extensionData
                }
            };

            return viaPoint;
        }

        public static PlannedRideFeature CreateRouteSegmentFeature(List<GeoCoordinate> coordinates, Guid? id = null,
            bool snapToTrail = false, bool snapToRides = false, string segmentType = OffTrailSegment, double? lengthInMeters = null,
            double? durationInSeconds = null, double? minElevation = null, double? maxElevation = null, double? averageElevation = null, 
            IDictionary<string, JToken> extensionData = null)
        {
            var routeSegment = new PlannedRideFeature()
            {
                Geometry = new PlannedRideLineStringGeometry()
                {
                    Coordinates = coordinates
                },
                Properties = new PlannedRideFeatureSegmentProperties()
                {
                    Id = id ?? Guid.NewGuid(),
                    SnapToTrail = snapToTrail,
                    SnapToRides = snapToRides,
                    SegmentType = segmentType,
                    LengthInMeters = lengthInMeters,
                    DurationInSeconds = durationInSeconds,
                    MinElevation = minElevation,
                    MaxElevation = maxElevation,
                    AverageElevation = averageElevation,
                    ExtensionData = extensionData
                }
            };

            return routeSegment;
        }
        #endregion
    }
}
