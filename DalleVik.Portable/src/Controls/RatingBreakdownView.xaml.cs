/*
 * Shows five bars in a grid whose widths follow five rating counts. Each count has a bindable
 * property whose change callback copies the new value into the matching plain property and then
 * calls LayoutGrid. LayoutGrid reads all five plain properties and sizes the bar elements count1
 * to count5 together, so changing one count can resize the other bars.
 */
using System.Linq;
using System;
using Xamarin.Forms;

namespace DalleVik.Portable.Controls
{
    public partial class RatingBreakdownView : Grid, Splat.IEnableLogger
    {
        /// <summary>
        /// Each of the five Count properties repeats this pattern. The callback writes the plain
        /// property first so that LayoutGrid sees the new value. Assigning Count1 directly only
        /// stores the value and raises the change event. It neither updates the bindable value nor
        /// lays out the grid.
        /// </summary>
        public static readonly BindableProperty Count1Property
            = BindableProperty.Create(propertyName: "Count1",
                returnType: typeof(int),
                declaringType: typeof(RatingBreakdownView),
                defaultValue: default(int),
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    (bindable as RatingBreakdownView).Count1 = (int)newValue;
                    (bindable as RatingBreakdownView).LayoutGrid();
                });

        public static readonly BindableProperty Count2Property
            = BindableProperty.Create(propertyName: "Count2",
                returnType: typeof(int),
                declaringType: typeof(RatingBreakdownView),
                defaultValue: default(int),
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    (bindable as RatingBreakdownView).Count2 = (int)newValue;
                    (bindable as RatingBreakdownView).LayoutGrid();
                });

        public static readonly BindableProperty Count3Property
            = BindableProperty.Create(propertyName: "Count3",
                returnType: typeof(int),
                declaringType: typeof(RatingBreakdownView),
                defaultValue: default(int),
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    (bindable as RatingBreakdownView).Count3 = (int)newValue;
                    (bindable as RatingBreakdownView).LayoutGrid();
                });

        public static readonly BindableProperty Count4Property
            = BindableProperty.Create(propertyName: "Count4",
                returnType: typeof(int),
                declaringType: typeof(RatingBreakdownView),
                defaultValue: default(int),
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    (bindable as RatingBreakdownView).Count4 = (int)newValue;
                    (bindable as RatingBreakdownView).LayoutGrid();
                });

        public static readonly BindableProperty Count5Property
            = BindableProperty.Create(propertyName: "Count5",
                returnType: typeof(int),
                declaringType: typeof(RatingBreakdownView),
                defaultValue: default(int),
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    (bindable as RatingBreakdownView).Count5 = (int)newValue;
                    (bindable as RatingBreakdownView).LayoutGrid();
                });

        int _count1;
        public int Count1 { get => _count1; set {

                // Returning on an equal value means no change event is raised for it.
                if (_count1 == value)
                    return;

                _count1 = value;

                OnPropertyChanged();
            } }
        int _count2;
        public int Count2
        {
            get => _count2; set
            {

                if (_count2 == value)
                    return;

                _count2 = value;

                OnPropertyChanged();
            }
        }
        int _count3;
        public int Count3
        {
            get => _count3; set
            {

                if (_count3 == value)
                    return;

                _count3 = value;

                OnPropertyChanged();
            }
        }
        int _count4;
        public int Count4
        {
            get => _count4; set
            {

                if (_count4 == value)
                    return;

                _count4 = value;

                OnPropertyChanged();
            }
        }
        int _count5;
        public int Count5
        {
            get => _count5; set
            {

                if (_count5 == value)
                    return;

                _count5 = value;

                OnPropertyChanged();
            }
        }
        private void LayoutGrid()
        {
            // Index i pairs a count with its bar, so both arrays must stay in the same order.
            var counts = new[] { Count1, Count2, Count3, Count4, Count5 };
            var bars = new[] { count1, count2, count3, count4, count5 };
            // With all counts at zero the total is zero, but every bar is then hidden and no
            // division happens.
            var total = counts.Sum();
            for (var i = 0; i < bars.Length; i++)
            {
                // The bar spans its share of the six rating columns.
                bars[i].IsVisible = counts[i] > 0;
                // For example, counts 3, 1, 0, 0, 2 give a total of 6 and spans of 3, 1, 2 for the
                // visible bars. With counts 1 and 99 the share 0.06 rounds to 0, so Math.Max lifts
                // it to 1, while 5.94 rounds to 6. Math.Round uses banker's rounding, so 2.5
                // becomes 2. A hidden bar keeps its previous span.
                if (counts[i] > 0)
                    SetColumnSpan(bars[i], Math.Max(1, (int)Math.Round(6.0 * counts[i] / total)));
            }
        }

        public RatingBreakdownView()
        {
            InitializeComponent();

            // The bars exist only after InitializeComponent, so this call comes after it. With
            // every count at its default of zero, it hides all five bars.
            LayoutGrid();
        }
    }
}
