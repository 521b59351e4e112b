/*
 * Base class for map plugins. The map view model calls its virtual handlers for taps, touches,
 * rotation and panning. Handlers that return a bool report whether the plugin handled the event,
 * and every default returns false. Initialize stores the map, and Mapbox refuses to return it
 * before that.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using DalleVik.Portable.Map.Mapbox;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.PageModels
{
    public abstract class MapPlugin : INotifyPropertyChanged
    {
        private MapViewModel mapbox;

        /// <summary>
        /// Throws InvalidOperationException until Initialize has stored a map, so a subclass that
        /// skips base.Initialize fails at its first map access.
        /// </summary>
        protected MapViewModel Mapbox
        {
            get
            {
                if (mapbox == null)
                {
                    throw new System.InvalidOperationException(
                        $"Call base.{nameof(Initialize)}() before getting {typeof(MapViewModel)}.");
                }

                return mapbox;
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Subclasses check this before reacting to event hub messages. It starts true and raises
        /// PropertyChanged only when the value actually changes.
        /// </summary>
        public bool AreMessagesEnabled
        {
            get => _areMessagesEnabled;
            set { if (_areMessagesEnabled == value) return; _areMessagesEnabled = value; RaisePropertyChanged();}
        }

        private bool _areMessagesEnabled = true;

        public virtual Task Initialize(MapViewModel map)
        {
            mapbox = map;
            return Task.CompletedTask;
        }

        public virtual void CleanUp()
        {
        }

        /// <summary>
        /// Returning false leaves the touch unhandled. GeofenceDrawingPlugin overrides this and
        /// returns true.
        /// </summary>
        public virtual bool MapTouchesMoved(ILatLon position, MapFeature touchedFeature)
        {
            return false;
        }

        public virtual void BeforeMapTapped()
        {
        }

        public virtual Task<bool> MapTapped(ILatLon position, MapFeature tappedFeature)
        {
            return Task.FromResult(false);
        }

        public virtual bool MapLongTapped(ILatLon position)
        {
            return false;
        }

        public virtual bool CompassTapped()
        {
            return false;
        }

        public virtual void MapRotated()
        {
        }

        public virtual void MapPanned()
        {
        }

        public virtual void ShowActivityFeedItem(ActivityFeedItem feedItem,
            IEnumerable<ModelBase> models = null)
        {
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Stores the value and raises PropertyChanged only when EqualityComparer&lt;T&gt;.Default
        /// finds it different. It returns whether a change happened.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// Defaults to true. GeofenceMapPlugin overrides it with a feature check.
        /// </summary>
        public virtual bool IsEnabled { get; } = true;
    }
}
