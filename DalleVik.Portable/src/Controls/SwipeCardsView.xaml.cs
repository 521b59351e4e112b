/*
 * Shows a bound collection as swipeable cards by giving the CarouselView element a private copy of
 * whatever is bound to ItemsSource. Setting ItemsSource detaches from the old collection's change
 * events, rebuilds the copy, recomputes HasItemsSource and attaches to the new collection. Later
 * changes to an observable source repeat the rebuild and recompute. On iOS each rebuild replaces
 * the copy with a new collection; on Android the same collection is refilled in place.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Splat;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SwipeCardsView : ContentView, IEnableLogger
    {
        /// <summary>
        /// The propertyChanged callback routes changes made through bindings or SetValue to
        /// OnItemsSourceChanged.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(
                propertyName: "ItemsSource",
                returnType: typeof(IEnumerable),
                declaringType: typeof(SwipeCardsView),
                defaultValue: default(IEnumerable),
                defaultBindingMode: BindingMode.OneWay,
                propertyChanged: (bindable, oldValue, newValue) => ((SwipeCardsView)bindable).OnItemsSourceChanged(oldValue, newValue));

        public IEnumerable ItemsSource
        {
            get
            {
                return (IEnumerable)GetValue(ItemsSourceProperty);
            }
            set
            {
                if (object.Equals(ItemsSource, value))
                {
                    return;
                }

                // The old value is captured before SetValue so the handler can detach from that
                // collection.
                var old = this.ItemsSource;
                SetValue(ItemsSourceProperty, value);
                var newVal = this.ItemsSource;
                OnItemsSourceChanged(old, newVal);
                OnPropertyChanged("ItemsSource");
            }
        }

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(
                propertyName: "ItemTemplate",
                returnType: typeof(DataTemplate),
                declaringType: typeof(SwipeCardsView),
                defaultValue: default(DataTemplate));

        public DataTemplate ItemTemplate
        {
            get
            {
                return (DataTemplate)GetValue(ItemTemplateProperty);
            }
            set
            {
                if (object.Equals(ItemTemplate, value))
                {
                    return;
                }

                SetValue(ItemTemplateProperty, value);
                OnPropertyChanged("ItemTemplate");
            }
        }

        /// <summary>
        /// Values below zero fail validation and are rejected; the default spacing is 16.
        /// </summary>
        public static readonly BindableProperty ItemSpacingProperty =
            BindableProperty.Create(
                propertyName: "ItemSpacing",
                returnType: typeof(double),
                declaringType: typeof(SwipeCardsView),
                defaultValue: 16d,
                validateValue: (bindable, value) => (double)value >= 0d,
                defaultBindingMode: BindingMode.OneWay
            );

        public double ItemSpacing
        {
            get
            {
                return (double)GetValue(ItemSpacingProperty);
            }
            set
            {
                if (this.ItemSpacing == value)
                {
                    return;
                }

                SetValue(ItemSpacingProperty, value);
                OnPropertyChanged("ItemSpacing");
            }
        }

        /// <summary>
        /// TwoWay by default, so the resets to 0 made during each rebuild are written back to a
        /// bound source.
        /// </summary>
        public static readonly BindableProperty SelectedItemIndexProperty =
            BindableProperty.Create(
                propertyName: "SelectedItemIndex",
                returnType: typeof(int),
                declaringType: typeof(SwipeCardsView),
                defaultValue: default(int),
                defaultBindingMode: BindingMode.TwoWay);

        public int SelectedItemIndex
        {
            get
            {
                return (int)GetValue(SelectedItemIndexProperty);
            }
            set
            {
                if (this.SelectedItemIndex == value)
                {
                    return;
                }

                SetValue(SelectedItemIndexProperty, value);
                OnPropertyChanged("SelectedItemIndex");
            }
        }

        /// <summary>
        /// True only when the carousel's items hold at least one element, not merely when a source
        /// is set.
        /// </summary>
        bool hasItemsSource;
        public bool HasItemsSource
        {
            get { return hasItemsSource; }
            private set
            {
                if (this.hasItemsSource == value)
                {
                    return;
                }

                this.hasItemsSource = value;
                OnPropertyChanged("HasItemsSource");
            }
        }

        /// <summary>
        /// The carousel is always given this copy rather than ItemsSource itself.
        /// </summary>
        ObservableCollectionEx<object> internalItemsSource = new ObservableCollectionEx<object>();
        public SwipeCardsView()
        {
            InitializeComponent();
        }

        void OnItemsSourceChanged(object oldValue, object newValue)
        {
            // Detaching first stops changes in the replaced collection from rebuilding this view.
            if (oldValue is INotifyCollectionChanged col && col != null)
            {
                col.CollectionChanged -= ItemsSource_CollectionChanged;
            }

            // The rebuild must come first because UpdateHasItemsSource reads the carousel's items.
            UpdateInternalItemsSource();
            UpdateHasItemsSource();

            if (newValue is INotifyCollectionChanged col1 && col1 != null)
            {
                col1.CollectionChanged += ItemsSource_CollectionChanged;
            }
        }

        /// <summary>
        /// Every change kind triggers a full re-copy; adding one item to a 10-item source copies
        /// all 11 again.
        /// </summary>
        void ItemsSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateInternalItemsSource();
            UpdateHasItemsSource();
        }

        private void UpdateInternalItemsSource()
        {
            try
            {
                // Each rebuild returns the selection to the first card.
                SelectedItemIndex = 0;
                // On any other platform neither case runs, so the carousel keeps its items and
                // only the selection is reset.
                switch (Device.RuntimePlatform)
                {
                    case Device.iOS:
                        // The old copy is cleared only after the carousel has been switched to the
                        // new one (or to null when there is no source).
                        var oldInternal = internalItemsSource;
                        internalItemsSource = null;
                        if (ItemsSource != null)
                        {
                            internalItemsSource = new ObservableCollectionEx<object>();

                            foreach (var item in ItemsSource)
                            {
                                internalItemsSource.Add(item);
                            }

                        }

                        CarouselView.ItemsSource = internalItemsSource;
                        if (oldInternal != null)
                        {
                            oldInternal.Clear();
                        }
                        break;
                    case Device.Android:
                        // With no source the carousel is given null, the copy is emptied, and the
                        // method returns.
                        if (ItemsSource == null)
                        {
                            CarouselView.ItemsSource = null;
                            internalItemsSource.Clear();
                            return;
                        }
                        // The iOS path can leave the copy null, so it is recreated here if needed.
                        internalItemsSource = internalItemsSource ?? new ObservableCollectionEx<object>();
                        // New items are appended before the old ones are removed from the front;
                        // with 3 old and 5 new items the copy grows to 8, then three removals at
                        // index 0 leave the 5 new items in source order.
                        int count = internalItemsSource.Count;

                        foreach (var item in ItemsSource)
                        {
                            internalItemsSource.Add(item);
                        }

                        for (int i = 0; i < count; i++)
                        {
                            internalItemsSource.RemoveAt(0);
                        }

                        CarouselView.ItemsSource = internalItemsSource;
                        break;
                }
            }
            catch (Exception e)
            {
                // Any exception in the rebuild is logged as a warning and not rethrown.
                this.Log().Warn(e, "Failed to update items source.");
            }
        }

        private void UpdateHasItemsSource()
        {
            // Reading at most one element tells whether the items are non-empty for any
            // IEnumerable, without needing a count.
            if (CarouselView.ItemsSource != null)
            {
                foreach (var _ in CarouselView.ItemsSource)
                {
                    this.HasItemsSource = true;
                    return;
                }
            }

            this.HasItemsSource = false;
        }
    }
}
