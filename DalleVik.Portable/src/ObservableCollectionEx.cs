using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace DalleVik.Portable
{
    /// <summary>
    /// An ObservableCollection whose bulk changes (Set, AddRange, Remove by predicate) raise one Reset instead of one event
    /// per item.
    /// </summary>
    public class ObservableCollectionEx<T> : ObservableCollection<T>
    {
        public ObservableCollectionEx()
        {
        }

        public ObservableCollectionEx(IEnumerable<T> items) : base(items)
        {
        }

        /// <summary>
        /// Replaces the whole content.
        /// </summary>
        public void Set(IEnumerable<T> items)
        {
            var list = items?.ToList() ?? new List<T>();
            Items.Clear();
            foreach (var item in list)
                Items.Add(item);
            RaiseReset();
        }

        public void AddRange(IEnumerable<T> items)
        {
            var list = items?.ToList();
            if (list == null || list.Count == 0)
                return;
            foreach (var item in list)
                Items.Add(item);
            RaiseReset();
        }

        /// <summary>
        /// Removes every item that matches; returns how many were removed.
        /// </summary>
        public int Remove(Func<T, bool> predicate)
        {
            var removed = Items.Where(predicate).ToList();
            if (removed.Count == 0)
                return 0;
            foreach (var item in removed)
                Items.Remove(item);
            RaiseReset();
            return removed.Count;
        }

        public void Update(int index, T item) => this[index] = item;

        public void Update(T item, IEqualityComparer<T> comparer) => Update(new[] { item }, comparer);

        /// <summary>
        /// Puts each given item in the place of the item it equals by the comparer; items with no equal are ignored.
        /// </summary>
        public void Update(IEnumerable<T> items, IEqualityComparer<T> comparer)
        {
            foreach (var item in items.ToList())
            {
                for (var i = 0; i < Count; i++)
                {
                    if (comparer.Equals(this[i], item))
                    {
                        this[i] = item;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Tells the listeners that an item changed inside (a Replace of the item by itself).
        /// </summary>
        public void Refresh(T item)
        {
            var index = IndexOf(item);
            if (index >= 0)
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, item, item, index));
        }

        public void Refresh(IEnumerable<T> items)
        {
            foreach (var item in items.ToList())
                Refresh(item);
        }

        void RaiseReset()
        {
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }

    public static class ListReplaceExtensions
    {
        /// <summary>
        /// Makes the collection hold exactly the given items, in their order.
        /// </summary>
        public static void UpdateCollection<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            collection.Clear();
            foreach (var item in items)
                collection.Add(item);
        }

        /// <summary>
        /// Makes the list hold the new items while keeping the instances it already holds for equal items (handing each pair
        /// to merger when given): items absent from the new list are removed unless preserver keeps them, new ones are
        /// inserted where findIndexForInsert says (else appended). Returns whether anything was added or removed.
        /// </summary>
        public static bool ReplaceAndPreserveEqualItems<T>(this IList<T> list, IEnumerable<T> newItems, IEqualityComparer<T> comparer,
            Action<T, T> merger = null, Func<T, bool> preserver = null, Func<IEnumerable<T>, T, int> findIndexForInsert = null)
        {
            var incoming = newItems?.ToList() ?? new List<T>();
            var changed = false;

            foreach (var existing in list.ToList())
            {
                var match = incoming.FirstOrDefault(n => comparer.Equals(existing, n));
                if (match == null && !incoming.Any(n => comparer.Equals(existing, n)))
                {
                    if (preserver == null || !preserver(existing))
                    {
                        list.Remove(existing);
                        changed = true;
                    }
                }
                else
                {
                    merger?.Invoke(existing, match);
                }
            }

            foreach (var item in incoming)
            {
                if (list.Any(e => comparer.Equals(e, item)))
                    continue;

                var index = findIndexForInsert?.Invoke(list, item) ?? list.Count;
                list.Insert(Math.Max(0, Math.Min(index, list.Count)), item);
                changed = true;
            }

            return changed;
        }
    }
}
