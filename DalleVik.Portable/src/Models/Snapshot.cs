/*
 * An image description with size, URL and map type that raises PropertyChanged itself, and only
 * when a property actually changes. Clone creates an instance with no subscribers and fills it
 * through PopulateClone, which copies through the target's setters.
 */
using Newtonsoft.Json;
using PropertyChanged;
using System;
using System.ComponentModel;

namespace DalleVik.Portable.Models
{
    [AddINotifyPropertyChangedInterface]
    public class Snapshot : ICloneable<Snapshot>, INotifyPropertyChanged
    {
        private int width;
        private int height;
        private string url;
        private MapType mapType;

        /// <summary>
        /// field: NonSerialized applies to the event's backing delegate field, so subscribers are
        /// not carried along by binary serialization.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public int Width
        {
            get => width;
            set
            {
                if (width == value)
                    return;
                width = value;
                OnPropertyChanged(nameof(Width));
            }
        }

        public int Height
        {
            get => height;
            set
            {
                if (height == value)
                    return;
                height = value;
                OnPropertyChanged(nameof(Height));
            }
        }

        public string Url
        {
            get => url;
            set
            {
                if (string.Equals(url, value, StringComparison.Ordinal))
                    return;
                url = value;
                OnPropertyChanged(nameof(Url));
            }
        }

        public MapType MapType
        {
            get => mapType;
            set
            {
                if (mapType == value)
                    return;
                mapType = value;
                OnPropertyChanged(nameof(MapType));
            }
        }

        /// <summary>
        /// Makes a field-by-field copy into a fresh instance that has no subscribers.
        /// </summary>
        /// <summary>
        /// Puts the current ticks in the Url's query, so an image view loads the regenerated file instead of its cached copy.
        /// </summary>
        public void AppendTicksAsQueryString()
        {
            // Splitting at '?' drops any earlier query, so repeated calls replace the ticks
            // instead of stacking them. For example, 'a.png?5' becomes 'a.png?' followed by the
            // new tick count. A null Url is left as it is.
            if (Url != null)
                Url = Url.Split('?')[0] + "?" + DateTime.UtcNow.Ticks;
        }

        public Snapshot Clone()
        {
            var clone = new Snapshot();
            PopulateClone(clone);
            return clone;
        }

        /// <summary>
        /// Because the target's setters are used, an existing target raises events only for values
        /// that differ from what it holds.
        /// </summary>
        public void PopulateClone(Snapshot clone)
        {
            clone.Width = Width;
            clone.Height = Height;
            clone.Url = Url;
            clone.MapType = this.MapType;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
