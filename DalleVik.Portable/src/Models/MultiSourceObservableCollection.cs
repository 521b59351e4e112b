/*
 * Merges several ObservableCollection sources into one collection that follows their changes. The
 * constructor copies each source's current items and subscribes to its CollectionChanged event.
 * The handler then replays each source's Add, Replace, Remove and Reset actions into this
 * collection. Items are matched with ModelBaseEqualityComparer.Default, so an incoming item equal
 * to one already present updates that entry instead of being added twice.
 */
using DalleVik.Portable.Extensions;
using Splat;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace DalleVik.Portable.Models
{
	public class MultiSourceObservableCollection<T> : ObservableCollectionEx<T>, IEnableLogger where T : ModelBase
    {
        /// <summary>
        /// The list of sources is kept so that Reset can check which items the other sources still
        /// hold.
        /// </summary>
        private List<ObservableCollection<T>> sources;

        public MultiSourceObservableCollection(params ObservableCollection<T>[] sources)
        {
            this.sources = sources.ToList();
            foreach (var source in this.sources)
            {
                // Items from a later source that equal items from an earlier one update the
                // existing entries rather than being added as duplicates.
                AddAndOrUpdateItems(source.ToList());
                source.CollectionChanged += Source_CollectionChanged;
            }
        }

		private void Source_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The switch has no Move case, so reordering a source leaves this collection
            // unchanged.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Reset:
                    // On Reset, items that no other source contains are removed, and then the
                    // resetting source's current items are re-added. For example, with source A
                    // holding {x, y} and source B holding {y}, a reset of A to empty removes x and
                    // keeps y.
                    var mergedSource = sources.FirstOrDefault(x => x == sender);
                    var resetKeepItems = sources.Where(s => s != sender).SelectMany(x => x).ToList();
                    this.Remove(item => !resetKeepItems.Contains(item, ModelBaseEqualityComparer.Default));
                    if (mergedSource != null)
                    {
                        AddAndOrUpdateItems(mergedSource.ToList());
                    }
                    break;
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Replace:
				    var newItems = e.NewItems?.Cast<T>().ToList();
                    if (e.Action == NotifyCollectionChangedAction.Replace && e.OldItems != null)
                    {
                        // On Replace, old items that have no equal among the new ones are removed
                        // first. Old items equal to a new item stay in place and are updated by
                        // the call below.
                        var staleItems = e.OldItems.Cast<T>().Except(newItems ?? new List<T>(), ModelBaseEqualityComparer.Default).ToList();
                        this.Remove(item => staleItems.Contains(item, ModelBaseEqualityComparer.Default));
                    }
                    AddAndOrUpdateItems(newItems);
                    break;
                case NotifyCollectionChangedAction.Remove:
					// Every item here that equals one of the removed items is deleted. A null or
					// empty OldItems changes nothing.
					var removeItems = e.OldItems?.Cast<T>().ToList();
                    if (removeItems?.Any() == true)
                    {
                        this.Remove(item => removeItems.Contains(item, ModelBaseEqualityComparer.Default));
                    }
                    break;
            }
        }

        private void AddAndOrUpdateItems(IEnumerable<T> items)
        {
            // A null argument arrives when an Add or Replace event has no NewItems.
            if(items == null)
            {
                return;
            }

            // Intersect returns the elements of items that equal something already present, so
            // Update receives the incoming versions of those entries.
            var itemsToUpdate = items.Intersect<T>(this.ToList(), ModelBaseEqualityComparer.Default).ToList();

            // Intersect returned elements of items itself, so Except removes those same instances.
            // Only items that have no equal entry here go on to AddRange.
            var newItems = items.Except(itemsToUpdate).ToList();

            Update(itemsToUpdate, ModelBaseEqualityComparer.Default);
            AddRange(newItems);
        }
    }
}
