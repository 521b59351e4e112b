/*
 * Lets a map page draw editable objects. The objects in drawingObjects are turned into map
 * features through a bound collection made in Initialize, so each time the collection's contents
 * are replaced, the overlay is redrawn. Subclasses decide how an object becomes features, what a
 * tap records, and which layers exist. Taps, clears and SetDrawableObjects all go through the
 * private UpdateDrawableObjects, which resets the collection from a fresh copy of a list. Only the
 * first object counts as active, and drawing actions do nothing while it is absent.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Map.Mapbox;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.Permissions;
using Splat;

/// <summary>
/// The DrawingMapPlugin is responsible for enabling drawing features on the map.
/// It needs to: 
/// 1. Support objects that are passed in for drawing, individually or all at once
/// 2. Update the drawn objects as clicks happen
/// </summary>
namespace DalleVik.Portable.PageModels
{
    public abstract class DrawingMapPlugin<T> : FirstViewReadOnlyMapPlugin, IEnableLogger where T : ModelBase
    {
        #region Private Members

        /// <summary>
        /// Source collection for the overlay's bound features; its contents are replaced as a whole
        /// rather than edited item by item.
        /// </summary>
        ObservableCollectionEx<T> drawingObjects = new ObservableCollectionEx<T>();

        /// <summary>
        /// Created in Initialize and added to the map's overlays; not baked, so its features can
        /// still change after it is shown.
        /// </summary>
        VectorMapOverlay overlay;

        #endregion

        #region Public Properties

        /// <summary>
        /// First element of drawingObjects, or null when empty; every drawing action checks it and
        /// does nothing without it.
        /// </summary>
        public T ActiveDrawingObject 
        {
            get 
            {
                if (drawingObjects == null || drawingObjects.Count == 0)
                {
                    return null;
                }

                return drawingObjects[0];
            }
        }

        #endregion

        #region Abstract Methods

        /// <summary>
        /// Used by the bound collection to produce the features drawn for each object.
        /// </summary>
        protected abstract Task<IEnumerable<MapFeature>> EntityToFeatures(Object entity);

        /// <summary>
        /// Records a tapped position in the subclass's drawing data; MapTapped calls it before
        /// refreshing the collection.
        /// </summary>
        protected abstract void AddDrawablePosition(ILatLon position);

        /// <summary>
        /// Positions used to frame the initial camera; null or empty falls back to the stored view.
        /// </summary>
        protected abstract List<ILatLon> GetDrawablePositions();

        /// <summary>
        /// Removes all positions from the subclass's drawing data; ClearDrawnPoints refreshes the
        /// overlay afterwards.
        /// </summary>
        protected abstract void ClearDrawablePoints();

        /// <summary>
        /// Requested once, in Initialize, to supply the overlay's layers.
        /// </summary>
        protected abstract ObservableCollectionEx<LayerSelector> CreateLayers();

        #endregion

        #region Events
        /// <summary>
        /// Raised after a tap has added a position and the overlay has been refreshed.
        /// </summary>
        public event EventHandler<ILatLon> OnPositionAdded;

        /// <summary>
        /// The argument is null when all points were cleared, and the given position when one was
        /// cleared.
        /// </summary>
        public event EventHandler<ILatLon> OnPositionRemoved;
        #endregion

        #region Constructors

        public DrawingMapPlugin(IConfigurationService configService) : base(configService)
        {
        }

        #endregion

        #region MapPlugin overrides

        /// <summary>
        /// Base initialization runs first and sets the initial camera view. The overlay is then
        /// added to the map before its Features binding is awaited.
        /// </summary>
        public override async Task Initialize(MapViewModel map)
        {
            await base.Initialize(map);

            map.Overlays.Add(overlay = new VectorMapOverlay
            {
                IsBaked = false,
                Layers = CreateLayers(),
            });

            // The binding reads each object's GuidKey through the key function and converts each
            // object by calling EntityToFeatures.
            overlay.Features = await BoundCollection<MapFeature>.Create(drawingObjects, model => ((T)model).GuidKey, null, entity => EntityToFeatures(entity), null);
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// A null list leaves the current objects unchanged, while an empty list clears them;
        /// otherwise the objects are replaced by a copy of the list.
        /// </summary>
        public void SetDrawableObjects(IList<T> drawableObjectList)
        {
            if (drawableObjectList == null)
            {
                return;
            }

            UpdateDrawableObjects(drawableObjectList);
        }

        /// <summary>
        /// Order matters: the subclass data is cleared first, then the collection is reset so the
        /// overlay redraws the emptied object, and only then are listeners notified.
        /// </summary>
        public void ClearDrawnPoints()
        {
            if (ActiveDrawingObject == null)
            {
                return;
            }

            ClearDrawablePoints();
            UpdateDrawableObjects(drawingObjects);
            OnPositionRemoved?.Invoke(this, null);
        }

        /// <summary>
        /// This base version refreshes the overlay and raises OnPositionRemoved with the position,
        /// but does not change the subclass's data itself.
        /// </summary>
        public virtual void ClearDrawnPoint(ILatLon position)
        {
            if (ActiveDrawingObject == null)
            {
                return;
            }

            UpdateDrawableObjects(drawingObjects);
            OnPositionRemoved?.Invoke(this, position);
        }

        /// <summary>
        /// Always completes with true, whether or not the tap was used. A tap is ignored when
        /// IsMapTapValid rejects it or no object is active.
        /// </summary>
        public override Task<bool> MapTapped(ILatLon position, MapFeature tappedFeature)
        {
            if (!IsMapTapValid(position))
            {
                return Task.FromResult(true);
            }

            if (ActiveDrawingObject == null)
            {
                return Task.FromResult(true);
            }

            AddDrawablePosition(position);
            // Passing drawingObjects itself works because UpdateDrawableObjects copies it into a
            // new list before calling Set.
            UpdateDrawableObjects(drawingObjects);
            OnPositionAdded?.Invoke(this, position);
            return Task.FromResult(true);
        }

        /// <summary>
        /// Lets subclasses force a redraw after changing an object's data, without replacing the
        /// objects.
        /// </summary>
        protected void UpdateDrawableObjects()
        {
            if (ActiveDrawingObject == null)
            {
                return;
            }

            UpdateDrawableObjects(drawingObjects);
        }

        #endregion

        /// <summary>
        /// Hook for subclasses to reject taps; the base version accepts every position.
        /// </summary>
        protected virtual bool IsMapTapValid(ILatLon position)
        {
            return true;
        }

        /// <summary>
        /// With at least one drawable position, the camera fits the bounds of the positions. If
        /// those bounds are not valid, neither the fit nor the stored view is applied.
        /// </summary>
        protected override async Task SetInitialMapView()
        {
            var pointsToCenter = GetDrawablePositions();
            if (pointsToCenter != null && pointsToCenter.Count > 0)
            {
                var bounds = new Bounds(pointsToCenter);
                if (bounds.IsValid == true)
                {
                    Mapbox.KeyTargetCamera = CameraUpdate.FitBounds(bounds, 0.1, 0.2, 0, 0);
                }
            }
            else
            {
                // fall back to the last stored map view if there are no points to center on
                await base.SetInitialMapView();
            }
        }

        /// <summary>
        /// Copying first means the list handed to Set is never the collection being reset, even
        /// when the caller passes drawingObjects.
        /// </summary>
        void UpdateDrawableObjects(IList<T> drawableObjectList)
        {
            drawingObjects.Set(new List<T>(drawableObjectList));
        }

    }
}
