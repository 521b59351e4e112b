/*
 * Lays out views built from a bound item collection in rows along one axis. It either wraps to a
 * new row when the next item would overflow or, in the ellipsis alignments, hides the overflow and
 * shows a "..." label. Setting ItemsSource or ItemTemplate replays a Reset and then one Add per
 * item through the panel's own _collectionChanged event. That rebuilds Children with the ellipsis
 * label at index 0 and one templated view per item after it. ForEachChildLayout computes a region
 * for each child and LayoutChildren applies them, while Spacing, Orientation and ItemTemplate
 * changes force a fresh layout.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Splat;
using Xamarin.Forms;

namespace DalleVik.Portable
{
    /// <summary>
    /// StackPanel with wrapping..
    /// </summary>
    public class WrapPanel : Layout<View>, IEnableLogger {
        /// <summary>
        /// The ellipsis label is put back at Children index 0 on every Reset; the layout loop skips
        /// that index and places the label last, either after the visible items or as an empty
        /// rectangle.
        /// </summary>
        private readonly View elipses = new Label { Text = "..." };
        private WrapPanelAlignment alignment;

        public WrapPanel() {
            Alignment = WrapPanelAlignment.LeftMultiRow;
            // Each panel has its own event; OnCollectionChanged drops those whose sender is not
            // this panel.
            _collectionChanged += OnCollectionChanged;
        }
        /// <summary>
        /// Starts with an empty handler so raising the event never needs a null check.
        /// </summary>
        private event EventHandler<NotifyCollectionChangedEventArgs> _collectionChanged = (sender, e) => { };

        public static readonly BindableProperty SpacingProperty = BindableProperty.Create<WrapPanel, double>(
            w => w.Spacing, 6.0, BindingMode.TwoWay, null,
            (bindable, oldvalue, newvalue) => ((WrapPanel)bindable).OnSizeChanged()
        );

        /// <summary>
        /// Changing the template discards the current views and recreates one per item of the
        /// current source, so items already shown take the new template.
        /// </summary>
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create<WrapPanel, DataTemplate>(
            w => w.ItemTemplate, default(DataTemplate), BindingMode.TwoWay, propertyChanged: 
            (bindable, oldvalue, newvalue) => {
                var panel = (WrapPanel)bindable;
                if (panel.ItemsSource != null) {
                    ItemsSource_OnItemChanged(bindable, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                    foreach (var item in panel.ItemsSource)
                    {
                        ItemsSource_OnItemChanged(bindable, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item));
                    }
                }
                panel.OnSizeChanged();
            }
        );

        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create<WrapPanel, IEnumerable>(
            w => w.ItemsSource, default(IEnumerable), BindingMode.TwoWay, propertyChanged: 
            (bindable, oldValue, newValue) => {
                // Only a source implementing INotifyCollectionChanged is followed for changes.
                if (oldValue is INotifyCollectionChanged) {
                    var oldCollection = (INotifyCollectionChanged)oldValue;
                    // Detaching from the old collection stops its later changes from adding views
                    // to this panel after the source has been replaced.
                    oldCollection.CollectionChanged -= ((WrapPanel)bindable).ItemsSource_OnCollectionChanged;
                }
                if (newValue != null)
                {
                    var newCollection = newValue as INotifyCollectionChanged;
                    if (newCollection != null)
                        newCollection.CollectionChanged += ((WrapPanel)bindable).ItemsSource_OnCollectionChanged;
                    // initialize contents
                    ItemsSource_OnItemChanged(bindable, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                    // Each item already present is added as if it had just arrived; later
                    // additions come through ItemsSource_OnCollectionChanged.
                    foreach (var item in newValue)
                    {
                        ItemsSource_OnItemChanged(bindable, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item));
                    }
                }
            });

        public static readonly BindableProperty OrientationProperty = BindableProperty.Create<WrapPanel, StackOrientation>(
            w => w.Orientation, StackOrientation.Vertical, BindingMode.TwoWay, null,
            (bindable, oldvalue, newvalue) => ((WrapPanel)bindable).OnSizeChanged()
        );

        public StackOrientation Orientation {
            get { return (StackOrientation)GetValue(OrientationProperty); }
            set
            {
                // Equal values return early so no redundant change notification or layout is
                // triggered.
                if (Orientation == value)
                    return;
                SetValue(OrientationProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>Gets or sets the Alignment that is rendered, updates when changed.</summary>
        public WrapPanelAlignment Alignment {
            get { return alignment; }
            set
            {
                if (alignment == value)
                    return;
                // Alignment is a plain field, not a bindable property, so a new value only raises
                // PropertyChanged and does not go through OnSizeChanged.
                alignment = value;
                OnPropertyChanged();
            }
        }

        /// <summary>Gets or sets the separation between items, updates when changed.</summary>
        public double Spacing {
            get { return (double)GetValue(SpacingProperty); }
            set
            {
                if (Spacing == value)
                    return;
                SetValue(SpacingProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>Gets or sets the item template, updates when changed.</summary>
        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set
            {
                if (ItemTemplate == value)
                    return;
                SetValue(ItemTemplateProperty, value);
                OnPropertyChanged();
            }
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set
            {
                if (ItemsSource == value)
                    return;
                SetValue(ItemsSourceProperty, value);
                OnPropertyChanged();
            }
        }

        public static bool IsLeftAligned(WrapPanelAlignment alignment)
        {
            // Flag test: true when the value shares any bit with either left alignment.
            return (alignment & (WrapPanelAlignment.LeftElipses | WrapPanelAlignment.LeftMultiRow)) != 0;
        }

        public static bool IsMultiRow(WrapPanelAlignment alignment)
        {
            // Flag test: true when the value shares any bit with either multi-row alignment.
            return (alignment & (WrapPanelAlignment.LeftMultiRow | WrapPanelAlignment.RightMultiRow)) != 0;
        }

        /// <summary>Implementation of layout using the current Alignment and Spacing.</summary>
        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            this.Log().Debug($"LayoutChildren {x},{y}");
             // ignore x and y because all layouts start from 0 and WrapLayout ignores x and y internally
            ForEachChildLayout(width, height,
                (child, region) => {
                    // Regions are relative to the panel's origin; a zero rectangle collapses
                    // truncated items and an unused ellipsis.
                    Xamarin.Forms.Layout.LayoutChildIntoBoundingRegion(child, region);
                });
        }

        /// <summary>
        /// Static so the property-changed callbacks, which only receive the bindable object, can
        /// raise the instance event; the panel is passed on as sender so OnCollectionChanged
        /// accepts it.
        /// </summary>
        private static void ItemsSource_OnItemChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ((WrapPanel)sender)._collectionChanged(sender, e);
        }

        private void ItemsSource_OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Passes this panel instead of the collection as sender; otherwise OnCollectionChanged
            // would drop the change.
            _collectionChanged(this, e);
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            if (sender != this)
                return;
            if (args.Action == NotifyCollectionChangedAction.Reset)
            {
                // Clearing also removes the ellipsis label, so it is added back first to keep it
                // at index 0, where the layout loop expects it.
                Children.Clear();
                Children.Add(elipses);
            } else
            {
                foreach (var item in args.NewItems)
                {
                    // Items that arrive before ItemTemplate is set are added when it is set. If
                    // the template yields no View, the rest of this change's items are skipped.
                    var content = ItemTemplate?.CreateContent() as View;
                    if (content == null)
                        return;
                    // Each new view binds to its own item.
                    content.BindingContext = item;

                    Children.Add(content);
                }
            }
        }

        /// <summary>Evaluates the region of every child and of the ellipses within the given size, and passes each to the given action.</summary>
        private void ForEachChildLayout(double width, double height, Action<View, Rectangle> todo)
        {
            // U runs along a row (width when Horizontal, height when Vertical) and V runs across
            // rows; lastU is the next free position in the row, lastV the start of the current row
            // and nextV the largest cross size seen.
            double lastU = 0;
            double lastV = 0;
            Size panelSize = new Size(width, height);
            double maxSize = SizeU(panelSize);
            // The ellipsis is measured unconstrained, so the space reserved for it is its natural
            // size.
            Size elipsesSize = elipses.GetSizeRequest(double.PositiveInfinity, double.PositiveInfinity).Request;

            bool useElipses = Alignment == WrapPanelAlignment.LeftElipses || Alignment == WrapPanelAlignment.RightElipses;
            bool hitElipses = false;
            double nextV = 0;
            bool beyondElipses = false;
            this.Log().Debug($"ForEachChildLayout {width}, {height}");
            for (int i=1; i < Children.Count; i++) { // index of 0 is for the elipses
                bool isLast = i == Children.Count - 1;
                var child = Children[i];
                Size size = child.GetSizeRequest(width, height).Request;
                double sizeU = SizeU(size);
                double sizeV = SizeV(size);
                double futureU = lastU + sizeU;
                // Except after the last item, room for one spacing and the ellipsis must remain,
                // so the ellipsis still fits if the next item does not. Example: width 100,
                // Spacing 6, ellipsis 10, items 40 wide: the first needs 56 and sits at 0; the
                // second needs 46+40+16=102, so it and each later item get empty rectangles and
                // the ellipsis is drawn at 46.
                if (useElipses  && !isLast) {
                    futureU += Spacing + SizeU(elipsesSize);
                }
                // Multi-row example: width 100, Spacing 6, items 40, 40 and 30 wide and 20 high
                // get U 0 and 46; the third needs 92+30=122, so the row wraps to V 0+20+6=26 and
                // it starts at U 0.
                if (futureU > maxSize) {
                    // no room to the next line
                    if (useElipses) {
                        // beyondElipses is never cleared, so once one item overflows, every later
                        // item is collapsed as well.
                        beyondElipses = true;
                        hitElipses = true;
                        this.Log().Debug("  TRUNCATE");
                    } else {
                        lastV += nextV + Spacing;
                        lastU = 0;
                        this.Log().Debug("  FILE");
                    }
                }
                Rectangle region;
                if (beyondElipses) {
                    region = new Rectangle(0, 0, 0, 0);
                } else {
                    region = ToRegion(lastU, lastV, size, panelSize);
                    lastU += sizeU + Spacing;
                    nextV = Math.Max(nextV, sizeV);
                }
                this.Log().Debug($"  child {region.X}, {region.Y} {region.Width}x{region.Height}");
                todo(child, region);
            }
            // place elipses
            var elipsesRegion = hitElipses ? ToRegion(lastU, lastV, elipsesSize, panelSize) : new Rectangle(0, 0, 0, 0);
            this.Log().Debug($"  ellipses {elipsesRegion.X}, {elipsesRegion.Y} {elipsesRegion.Width}x{elipsesRegion.Height}");
            todo(elipses, elipsesRegion);
            this.Log().Debug($"ForEachChildLayout end");
        }

        /// <summary>
        /// With Horizontal, rows run left to right so U is width; with Vertical, items stack top to
        /// bottom and rows become columns, so U is height.
        /// </summary>
        private double SizeU(Size size) {
            return Orientation == StackOrientation.Horizontal ? size.Width : size.Height;
        }

        private double SizeV(Size size) {
            return Orientation == StackOrientation.Horizontal ? size.Height : size.Width;
        }

        private Rectangle ToRegion(double u, double v, Size child, Size panel)
        {
            double sizeU = SizeU(child);
            double sizeV = SizeV(child);
            double maxU = SizeU(panel);
            Rectangle region;
            // Exact comparison rather than IsLeftAligned, so only the two named left values count
            // as left aligned here.
            var isLeftAligned = Alignment == WrapPanelAlignment.LeftElipses || Alignment == WrapPanelAlignment.LeftMultiRow;
            if (Orientation == StackOrientation.Horizontal) {
                // Right alignment mirrors the position from the far edge: with panel width 100, an
                // item 40 wide at u 46 gets x 100-40-46=14.
                region = isLeftAligned 
                    ? new Rectangle(u, v, sizeU, sizeV) 
                    : new Rectangle(maxU - sizeU - u, v, sizeU, sizeV);
            } else {
                // Vertical swaps the axes so u becomes Y and v becomes X; alignment has no effect
                // in this orientation.
                region = new Rectangle(v, u, sizeV, sizeU);
            }
            return region;
        }

        [SuppressMessage("ReSharper", "RedundantNameQualifier")]
        private void OnSizeChanged()
        {
            // Spacing, Orientation and ItemTemplate changes end up here, so a new value is applied
            // to the current children right away.
            this.ForceLayout();
        }
    }
}
