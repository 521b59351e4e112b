/*
 * Lets the user draw and edit one geofence outline on the map. Map taps become new vertices once
 * IsMapTapValid allows them, and a tap on a vertex opens a delete callout for the nearest point. A
 * touch drag moves the nearest vertex to the touch position. Every change writes to
 * ActiveDrawingObject.Points, and EntityToFeatures then turns that list into a point, a line and a
 * fill on layers whose ids start with the editing prefix. GetClosestDrawingPoint is the shared
 * lookup that turns a touch position into one stored vertex.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Map.Mapbox;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.PageModels
{
    public class GeofenceDrawingPlugin : DrawingMapPlugin<Geofence>
    {
        /// <summary>
        /// Hard cap on vertices: IsMapTapValid rejects a new point once the list holds exactly this
        /// many.
        /// </summary>
        private const int GeofencePointCountLimit = 24;
        /// <summary>
        /// Only map layers whose id starts with this prefix are selected by CreateLayers.
        /// </summary>
        private const string LayerPrefix = "geofencesEditing";
        private readonly IUserDialogs userDialog;

        public GeofenceDrawingPlugin(IUserDialogs userDialog, IConfigurationService configService) : base(configService)
        {
            this.userDialog = userDialog;
        }

        public override void ClearDrawnPoint(ILatLon position)
        {
            if (ActiveDrawingObject != null)
            {
                // Removes the stored point that equals a coordinate built from the position. The
                // base method then runs even when there is no active object.
                ActiveDrawingObject.Points.Remove(new GeoCoordinate(position));
            }

            base.ClearDrawnPoint(position);
        }

        public override bool MapTouchesMoved(ILatLon touchPosition, MapFeature touchedFeature)
        {
            // Only drags that start on a drawn vertex, whether a point or a multi-point feature,
            // move anything. The method returns true in every case.
            if (touchedFeature != null && ActiveDrawingObject != null &&
                (touchedFeature is MultiPointFeature || touchedFeature is PointFeature))
            {
                var actualPoint = GetClosestDrawingPoint(touchPosition);
                // GetClosestDrawingPoint returns the touch position itself when there are no
                // points, so an exact match means there is nothing to move.
                if (actualPoint.Latitude != touchPosition.Latitude || actualPoint.Longitude != touchPosition.Longitude)
                {
                    // Looks up the vertex's slot so the new coordinate replaces it in place and
                    // the outline keeps its order.
                    var pointIndex = ActiveDrawingObject.Points.IndexOf((GeoCoordinate) actualPoint);
                    if (pointIndex != -1)
                    {
                        var newPosition = new GeoCoordinate
                        {
                            Latitude = touchPosition.Latitude,
                            Longitude = touchPosition.Longitude
                        };

                        ActiveDrawingObject.Points[pointIndex] = newPosition;
                        // The map shows the moved vertex only after UpdateDrawableObjects runs.
                        UpdateDrawableObjects();
                    }
                }
            }

            return true;
        }

        public override Task<bool> MapTapped(ILatLon position, MapFeature tappedFeature)
        {
            // A tap on a vertex does not add a point. It opens a delete callout for the nearest
            // vertex and reports the tap as handled.
            if (tappedFeature is MultiPointFeature || tappedFeature is PointFeature)
            {
                ShowPopupAtPoint(GetClosestDrawingPoint(position));
                return Task.FromResult(true);
            }

            // Any other tap closes an open callout before the base drawing handling gets the tap.
            HidePopup();
            return base.MapTapped(position, tappedFeature);
        }

        public void Cleanup()
        {
            HidePopup();
        }

        protected override bool IsMapTapValid(ILatLon position)
        {
            var activeObject = ActiveDrawingObject;
            if (activeObject == null)
            {
                return false;
            }

            // Checks for exactly the limit: with 24 points the tap is logged, a toast is shown and
            // no point is added.
            if (activeObject.Points.Count == GeofencePointCountLimit)
            {
                App.Localytics.TagEvent(AnalyticsEventTags.YouthPage.DrawGeofenceMaximumPointsReached);

                userDialog.Toast(GlobalAlert.GeofencePointLimitReached.GetDisplayValue());
                return false;
            }

            // Warns once the list already holds 18 or more points. For example, with 20 points the
            // toast reports 24 - 20 - 1 = 3 points left after this tap.
            if (activeObject.Points.Count + 1 >= 19)
            {
                var pointCountLeft = GeofencePointCountLimit - activeObject.Points.Count - 1;
                userDialog.Toast(string.Format(GlobalAlert.GeofencePointLimitApproaching.GetDisplayValue(),
                    pointCountLeft));
            }

            return true;
        }

        protected override void AddDrawablePosition(ILatLon position)
        {
            if (ActiveDrawingObject != null)
            {
                ActiveDrawingObject.Points.Add(new GeoCoordinate(position));
            }
        }

        protected override void ClearDrawablePoints()
        {
            // The callout points at a vertex that is about to vanish, so it is hidden first.
            HidePopup();

            if (ActiveDrawingObject != null)
            {
                ActiveDrawingObject.Points.Clear();
            }
        }

        protected override ObservableCollectionEx<LayerSelector> CreateLayers()
        {
            var newLayerSelector = LayerSelector.IdStartsWith(LayerPrefix);
            // Makes the editing layers visible as soon as the plugin creates them.
            newLayerSelector.LayerVisibility = true;
            return new ObservableCollectionEx<LayerSelector> {newLayerSelector};
        }

        protected override Task<IEnumerable<MapFeature>> EntityToFeatures(object entity)
        {
            var geofence = (Geofence) entity;
            if (geofence?.Points != null)
            {
                // A closed ring stored with its first point repeated at the end loses that last
                // point. This edits the geofence's own list, so [A,B,C,A] becomes [A,B,C] for
                // later drawing too.
                if (geofence.Points.Count > 1 &&
                    geofence.Points.FirstOrDefault().Equals(geofence.Points.LastOrDefault()))
                {
                    geofence.Points.RemoveAt(geofence.Points.Count - 1);
                }
            }
           
            var features = new List<MapFeature>();
            var coordinates = geofence?.Points?.Cast<ILatLon>().ToList();
            if (coordinates == null || coordinates.Count == 0)
            {
                return Task.FromResult(features.AsEnumerable());
            }

            MapFeature editingFeature;
            // Two or more points draw as a polyline. A single point draws as a point feature. Both
            // carry the "drawn" tag.
            if (coordinates.Count > 1)
            {
                editingFeature = new PolylineFeature(geofence.GuidKey, "drawn")
                {
                    Coordinates = new ObservableCollectionEx<ILatLon>(coordinates)
                };
            }
            else
            {
                editingFeature = new PointFeature(geofence.GuidKey, "drawn") {Coordinate = coordinates.First()};
            }

            editingFeature.StringAttributes.Add("editing", "drawn");
            features.Add(editingFeature);


            // A fill polygon is added only from three points on. For example, [A,B] gives just a
            // line, while [A,B,C] gives a line plus a filled area.
            if (coordinates.Count > 2)
            {
                var polygon = new PolygonFeature(geofence.GuidKey, "fill")
                {
                    Coordinates = new ObservableCollectionEx<ILatLon>(coordinates)
                };

                polygon.StringAttributes.Add("editing", "fill");
                features.Add(polygon);
            }

            return Task.FromResult(features.AsEnumerable());
        }

        protected override List<ILatLon> GetDrawablePositions()
        {
            var geofence = ActiveDrawingObject;
            // Returns null when no geofence is being drawn. Otherwise it returns a new list of the
            // same points as ILatLon.
            return geofence?.Points.ConvertAll(input => (ILatLon) input);
        }

        private void ShowPopupAtPoint(ILatLon position)
        {
            // The callout's action deletes the vertex at the callout position. If ShowCallout is
            // not set, nothing appears.
            Mapbox.ShowCallout?.Invoke(position, StringResources.DeleteText ?? "", null, () =>
            {
                ClearDrawnPoint(new GeoCoordinate(position.Latitude, position.Longitude));
            });
        }

        private void HidePopup() => Mapbox.HideCallout?.Invoke();

        /// <summary>
        /// Finds the vertex nearest to a position by latitude difference plus longitude difference
        /// in degrees. Strict &lt; keeps the first of equally near points. For example, with points
        /// (1,1) and (2,2), a tap at (1.2,1.1) scores 0.3 against 1.7 and returns (1,1).
        /// </summary>
        private ILatLon GetClosestDrawingPoint(ILatLon tapped)
        {
            // With no active object or no points, the position itself is returned, and callers
            // treat that as no vertex hit.
            if (ActiveDrawingObject?.Points is null || !ActiveDrawingObject.Points.Any())
            {
                return tapped;
            }

            ILatLon closestPoint = default(GeoCoordinate);
            var minDist = double.MaxValue;
            foreach (var point in ActiveDrawingObject.Points)
            {
                var dist = System.Math.Abs(point.Latitude - tapped.Latitude) + System.Math.Abs(point.Longitude - tapped.Longitude);
                if (dist < minDist)
                {
                    closestPoint = point;
                    minDist = dist;
                }
            }

            return closestPoint;
        }
    }
}
