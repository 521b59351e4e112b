/*
 * Extends the feature handler so that edits inside a multi-point feature's coordinate collection
 * also fire the change callback, not only property changes. It keeps one subscription to the
 * current collection. That subscription follows the feature when its Coordinates property is
 * replaced and is released on disable.
 */
using System.Collections.Specialized;
using System.ComponentModel;
using DalleVik.Portable.Map.Mapbox;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Map
{
    public abstract class MultiPointFeatureHandler<TModel> : FeatureHandler<TModel> where TModel : MultiPointFeature
    {
        private ObservableCollectionEx<ILatLon> subscribedCoordinates;

        protected ObservableCollectionEx<ILatLon> SubscribedCoordinates
        {
            get => subscribedCoordinates;
            // Moves the CollectionChanged subscription from the old collection to the new one.
            // Assigning null just unsubscribes, and reassigning the same collection still leaves
            // exactly one handler attached.
            set
            {
                if (subscribedCoordinates != null)
                {
                    subscribedCoordinates.CollectionChanged -= OnFeatureCoordinatesCollectionChanged;
                }

                subscribedCoordinates = value;

                if (subscribedCoordinates != null)
                {
                    subscribedCoordinates.CollectionChanged += OnFeatureCoordinatesCollectionChanged;
                }
            }
        }

        protected MultiPointFeatureHandler(TModel pf) : base(pf)
        {
        }

        protected override void OnEnablingMirror()
        {
            base.OnEnablingMirror();
            // A null feature yields a null collection, so nothing gets subscribed.
            SubscribedCoordinates = ((MultiPointFeature)SourceFeature)?.Coordinates;
        }

        protected override void OnDisablingMirror()
        {
            base.OnDisablingMirror();
            SubscribedCoordinates = null;
        }

        protected override void OnFeaturePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The Enabled check keeps a disabled handler from resubscribing when the feature swaps
            // its coordinate collection; the callback still fires through the base call.
            if (e.PropertyName == nameof(MultiPointFeature.Coordinates) && Enabled)
            {
                SubscribedCoordinates = SourceFeature.Coordinates;
            }
            base.OnFeaturePropertyChanged(sender, e);
        }

        protected virtual void OnFeatureCoordinatesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            InvokeFeatureChanged();
        }
    }
}
