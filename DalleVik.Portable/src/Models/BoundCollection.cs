/*
 * Keeps an observable list of items derived from a source collection in step with that source.
 * Create fills the list through Refill and only then subscribes to the source's change events.
 * keyOf turns each entity into a string key, and itemsByKey records which items came from that key
 * so they can be removed when the entity leaves. Reset and Move changes rebuild everything; other
 * changes remove the items of old entities and add items for new ones. Unsubscribe detaches the
 * handler; until it is called, the source's event keeps a reference to this collection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;

namespace DalleVik.Portable.Models
{
    /// <summary>
    /// Items made from each entity of a source collection, keyed by the entity, and kept in step with the source's changes.
    /// </summary>
    public class BoundCollection<T> : ObservableCollection<T>, IBoundCollection
    {
        private readonly IEnumerable source;
        private readonly Func<object, string> keyOf;
        private readonly Func<object, Task<IEnumerable<T>>> itemsOf;
        /// <summary>
        /// Records which items each key produced, so RemoveItemsOf takes out exactly those items.
        /// Two entities with the same key share one entry, and adding the second replaces the
        /// first's items.
        /// </summary>
        private readonly Dictionary<string, List<T>> itemsByKey = new Dictionary<string, List<T>>();

        private BoundCollection(IEnumerable source, Func<object, string> keyOf, Func<object, Task<IEnumerable<T>>> itemsOf, string debugName)
        {
            this.source = source;
            this.keyOf = keyOf;
            this.itemsOf = itemsOf;
            DebugName = debugName;
        }

        public string DebugName { get; set; }

        /// <summary>
        /// Each entity gives one item (itemOf) or several (itemsOf, used when given).
        /// </summary>
        public static async Task<BoundCollection<TItem>> Create<TSource, TItem>(TSource source, Func<object, string> keyOf,
            Func<object, Task<TItem>> itemOf, Func<object, Task<IEnumerable<TItem>>> itemsOf = null, string debugName = null)
            where TSource : INotifyCollectionChanged, IEnumerable
        {
            // Without itemsOf, the single-item function is wrapped into a one-element sequence; if
            // itemOf yields null, AddItemsOf drops that null.
            var collection = new BoundCollection<TItem>(source, keyOf, itemsOf ?? (async entity => new[] { await itemOf(entity) }), debugName);
            // The list is filled before the change handler is attached, so the returned collection
            // starts complete.
            await collection.Refill();
            source.CollectionChanged += collection.Source_CollectionChanged;
            return collection;
        }

        public void Unsubscribe() => ((INotifyCollectionChanged)source).CollectionChanged -= Source_CollectionChanged;

        /// <summary>
        /// A Replace change carries both OldItems and NewItems, so it falls through to
        /// remove-then-add.
        /// </summary>
        private async void Source_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Reset carries no item lists and Move only reorders, so both rebuild the list from
            // scratch.
            if (e.Action == NotifyCollectionChangedAction.Reset || e.Action == NotifyCollectionChangedAction.Move)
            {
                await Refill();
                return;
            }
            foreach (var entity in e.OldItems?.Cast<object>() ?? Enumerable.Empty<object>())
                RemoveItemsOf(keyOf(entity));
            // ToList snapshots NewItems before the awaits inside the loop.
            foreach (var entity in e.NewItems?.Cast<object>().ToList() ?? new List<object>())
                await AddItemsOf(entity);
        }

        private async Task Refill()
        {
            // Both the map and the list are emptied, so stale keys cannot later remove freshly
            // added items.
            itemsByKey.Clear();
            Clear();
            foreach (var entity in source.Cast<object>().ToList())
                await AddItemsOf(entity);
        }

        private async Task AddItemsOf(object entity)
        {
            var key = keyOf(entity);
            // A null result becomes an empty list and null items are dropped; e.g. [a, null, b] is
            // recorded as [a, b].
            var items = (await itemsOf(entity))?.Where(i => i != null).ToList() ?? new List<T>();
            // Removing first means re-adding an entity with the same key replaces its items
            // instead of duplicating them.
            RemoveItemsOf(key);
            itemsByKey[key] = items;
            foreach (var item in items)
                Add(item);
        }

        private void RemoveItemsOf(string key)
        {
            // An unknown key is a no-op, so removing an entity that produced nothing changes
            // nothing.
            if (key == null || !itemsByKey.TryGetValue(key, out var items))
                return;
            itemsByKey.Remove(key);
            foreach (var item in items)
                Remove(item);
        }
    }
}
