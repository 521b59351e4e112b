/*
 * Combines map-related flags into one readiness value and calls the supplied callback only when
 * that value changes. Each property setter stores its flag and then re-evaluates at once, so the
 * callback runs on the caller's thread inside the setter.
 */
using System;

namespace DalleVik.Droid
{
    internal class MapReadyState
    {
        private bool isAnimating;
        private bool isLoaded;
        private Action<bool> onReadinessChanged;
        /// <summary>
        /// Starts true, so setting IsLoaded to true while IsAnimating is false is enough to report
        /// ready.
        /// </summary>
        private bool isInForeground = true;
        private bool isOnMapPage = true;

        public MapReadyState(Action<bool> onReadinessChanged)
        {
            this.onReadinessChanged = onReadinessChanged;
            IsMapReady = false;
        }

        public bool IsMapReady { get; private set; }

        public bool IsAnimating
        {
            get => isAnimating;
            set { isAnimating = value; RefreshMapReady(); }
        }

        public bool IsLoaded
        {
            get => isLoaded;
            set { isLoaded = value; RefreshMapReady(); }
        }

        public bool IsInForeground
        {
            get => isInForeground;
            set { isInForeground = value; RefreshMapReady(); }
        }

        public bool IsOnMapPage
        {
            get => isOnMapPage;
            set { isOnMapPage = value; RefreshMapReady(); }
        }

        private void RefreshMapReady()
        {
            // Ready needs the map loaded, in the foreground and not animating. For example,
            // loaded=true, fore=true, anim=true gives false; clearing IsAnimating then flips the
            // value to true and fires the callback once.
            bool isMapReady = isLoaded && isInForeground && !isAnimating;
            Splat.LogHost.Default.Debug($"MapReady={isMapReady}: loaded={isLoaded} fore={IsInForeground} onmap={isOnMapPage} !anim={!isAnimating}");
            if (isMapReady != IsMapReady)
            {
                IsMapReady = isMapReady;
                onReadinessChanged.Invoke(isMapReady);
            }
        }
    }
}
