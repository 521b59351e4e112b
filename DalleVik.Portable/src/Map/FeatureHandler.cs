/*
 * Turns any property change on a map feature into one callback: while the mirror is enabled, the
 * handler listens to the feature's PropertyChanged and calls FeatureChangedAction. The generic
 * subclass gives a typed view of the same feature, and subclasses must implement
 * CreateNativeMapFeature.
 */
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Map.Mapbox;
using System;
using System.ComponentModel;

namespace DalleVik.Portable.Map
{
    public abstract class FeatureHandler : Mirror<MapFeature>
    {
        public FeatureHandler(MapFeature mapFeature)
        {
            Subject = mapFeature;
        }

        public Action FeatureChangedAction { get; set; }

        protected override void OnEnablingMirror()
        {
            if (Subject != null)
            {
                // Added here and removed in OnDisablingMirror, so the two must stay paired; a null
                // feature is skipped on both sides.
                Subject.PropertyChanged += OnFeaturePropertyChanged;
            }
        }

        protected override void OnDisablingMirror()
        {
            if (Subject != null)
            {
                Subject.PropertyChanged -= OnFeaturePropertyChanged;
            }
        }

        protected virtual void OnFeaturePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            InvokeFeatureChanged();
        }

        /// <summary>
        /// Does nothing while no callback is assigned.
        /// </summary>
        protected void InvokeFeatureChanged() => FeatureChangedAction?.Invoke();

        public abstract object CreateNativeMapFeature();
    }

    public abstract class FeatureHandler<TMapFeature> : FeatureHandler where TMapFeature : MapFeature
    {
        protected FeatureHandler(TMapFeature pf) : base(pf)
        {
        }

        protected TMapFeature SourceFeature
        {
            // Yields null if Subject holds a feature of another type; the setter writes the base
            // Subject, not a separate field.
            get => Subject as TMapFeature;
            set => Subject = value;
        }
    }
}
