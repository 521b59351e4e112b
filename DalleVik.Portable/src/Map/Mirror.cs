using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace DalleVik.Portable.Map
{
    /// <summary>
    /// Keeps something on the map in step with a model object while it is enabled.
    /// </summary>
    public interface IMirror
    {
        bool Enabled { get; }
        void Enable();
        void Disable();
    }

    /// <summary>
    /// Mirrors its Subject while enabled; changing the Subject of an enabled mirror moves it to the new one. A collection
    /// mirror is enabled from the start, an item mirror once its collection mirror has made it.
    /// </summary>
    public abstract class Mirror<T> : IMirror where T : class
    {
        private T subject;
        private bool active;

        protected Mirror(bool enabledFromStart = false)
        {
            active = enabledFromStart;
        }

        public T Subject
        {
            get => subject;
            set
            {
                if (ReferenceEquals(subject, value))
                    return;
                var wasActive = active;
                Disable();
                subject = value;
                if (wasActive)
                    Enable();
            }
        }

        private bool enabled;

        // Setting it enables or disables the mirror.
        public bool Enabled
        {
            get => enabled;
            set { if (value) Enable(); else Disable(); }
        }

        public void Enable()
        {
            active = true;
            if (Enabled || subject == null)
                return;
            enabled = true;
            OnEnablingMirror();
        }

        public void Disable()
        {
            active = false;
            if (!Enabled)
                return;
            OnDisablingMirror();
            enabled = false;
        }

        protected virtual void OnEnablingMirror()
        {
        }

        protected virtual void OnDisablingMirror()
        {
        }
    }

    /// <summary>
    /// Mirrors each item of an observable collection with its own item mirror, in the collection's order.
    /// </summary>
    public abstract class ObservableCollectionMirror<T> : Mirror<ObservableCollection<T>>
    {
        private List<KeyValuePair<T, IMirror>> mirrors = new List<KeyValuePair<T, IMirror>>();

        protected ObservableCollectionMirror() : base(true)
        {
        }

        protected IEnumerable<IMirror> ItemMirrors => mirrors.Select(m => m.Value).Where(m => m != null).ToList();

        protected abstract IMirror CreateItemMirror(T item);

        protected virtual void OnItemMirrorsChanged()
        {
        }

        protected override void OnEnablingMirror()
        {
            Subject.CollectionChanged += OnCollectionChanged;
            Update();
        }

        protected override void OnDisablingMirror()
        {
            Subject.CollectionChanged -= OnCollectionChanged;
            foreach (var mirror in mirrors)
                mirror.Value?.Disable();
            mirrors.Clear();
            OnItemMirrorsChanged();
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Update();

        private void Update()
        {
            var old = mirrors;
            var items = Subject.ToList();
            foreach (var gone in old.Where(m => !items.Contains(m.Key)))
                gone.Value?.Disable();
            mirrors = items.Select(item =>
            {
                var index = old.FindIndex(m => Equals(m.Key, item));
                if (index < 0)
                {
                    var mirror = CreateItemMirror(item);
                    mirror?.Enable();
                    return new KeyValuePair<T, IMirror>(item, mirror);
                }
                var kept = old[index];
                old.RemoveAt(index);
                return kept;
            }).ToList();
            OnItemMirrorsChanged();
        }
    }
}
