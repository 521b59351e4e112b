/*
 * Builds a row of filter buttons from a bindable item collection and rebuilds the row whenever the
 * collection is replaced or raises CollectionChanged. Changing ItemsSource moves the change
 * subscription from the old collection to the new one and then calls UpdateChildren, which clears
 * the Filters layout and adds one button per item plus a trailing button. FilterTappedCommand is
 * pushed onto existing buttons when it changes and onto each new button as it is added.
 */
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Input;
using DalleVik.Portable.I18n;
using DalleVik.Portable.Controls.Buttons;
using DalleVik.Portable.Models.Community.Filters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Controls
{
    public partial class ExploreFilterControl : Grid
    {
        /// <summary>
        /// Left margin of the leading button and right margin of the trailing button, so the row is
        /// inset at both ends only.
        /// </summary>
        private const double HorizontalMargin = 11d;

        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create("ItemsSource",
            typeof(IEnumerable), typeof(ExploreFilterControl), null, BindingMode.OneWay, null,
            ItemsSourcePropertyChangedHandler);

        public static readonly BindableProperty FilterTappedCommandProperty = BindableProperty.Create(
            "FilterTappedCommand", typeof(ICommand), typeof(ExploreFilterControl), null, BindingMode.OneWay, null,
            FilterTappedChangedCommandPropertyChangedHandler);

        public ExploreFilterControl()
        {
            InitializeComponent();

            // Corner radius follows half of SearchFrame's HeightRequest, so a height of 40 gives a
            // radius of 20 and rounded ends.
            SearchFrame.SetBinding(Frame.CornerRadiusProperty, new Binding(HeightRequestProperty.PropertyName,
                converter: new SourceToTargetTypeConverter<double, double>(h => h / 2.0), source: SearchFrame));

            if (Device.RuntimePlatform == Device.iOS) SearchBar.FontFamily = CustomFontFamily.DefaultLabel;
        }

        private static void ItemsSourcePropertyChangedHandler(BindableObject bindable, object oldValue, object newValue)
        {
            var filterControl = (ExploreFilterControl) bindable;

            // Unsubscribing here stops edits to a replaced collection from still rebuilding this
            // control.
            if (oldValue != null)
                if (oldValue is INotifyCollectionChanged sourceEventsOld)
                    sourceEventsOld.CollectionChanged -= filterControl.ItemsSourceCollectionChanged;

            if (newValue != null)
                if (newValue is INotifyCollectionChanged sourceEvents)
                    sourceEvents.CollectionChanged += filterControl.ItemsSourceCollectionChanged;

            filterControl.UpdateChildren();
        }

        private static void FilterTappedChangedCommandPropertyChangedHandler(BindableObject bindable, object oldValue,
            object newValue)
        {
            // Only ExploreFilterButton children receive the new command; other children are left
            // untouched.
            var buttons = ((ExploreFilterControl) bindable).Filters.Children;

            foreach (var item in buttons)
                if (item is ExploreFilterButton button)
                    button.Command = (ICommand) newValue;
        }

        private void ItemsSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateChildren();
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable) GetValue(ItemsSourceProperty);
            set
            {
                // Equal values return early, so PropertyChanged is not raised again.
                if (Equals(ItemsSource, value))
                    return;
                SetValue(ItemsSourceProperty, value);
                OnPropertyChanged();
            }
        }

        public ICommand FilterTappedCommand
        {
            get => (ICommand) GetValue(FilterTappedCommandProperty);
            set
            {
                if (Equals(FilterTappedCommand, value))
                    return;
                SetValue(FilterTappedCommandProperty, value);
                OnPropertyChanged();
            }
        }

        public void UpdateChildren()
        {
            Filters.Children.Clear();

            // Despite its name, this becomes true once any button has been added; !first marks the
            // next button as leading.
            var first = false;

            if (ItemsSource != null)
                foreach (var item in ItemsSource)
                {
                    // Search and content-type filters get no button of their own.
                    if (item is SearchFilter || item is ContentTypeFilter)
                        continue;

                    AddItem(item, !first);
                    first = true;
                }

            var moreItem = "•••";

            // With no visible items, for example a null source or one holding only skipped
            // filters, the trailing button shows the filter label and gets both margins, since it
            // is then leading and trailing at once.
            if (!first) moreItem = StringResources.ExploreFilterFilter;

            //Add "•••" or "Filter"
            AddItem(moreItem, !first, true);
        }

        private void AddItem(object item, bool isFirst, bool isLast = false)
        {
            var button = new ExploreFilterButton
            {
                AutomationId = "btnFilter",
                Margin = new Thickness(isFirst ? HorizontalMargin : 0, 0, isLast ? HorizontalMargin : 0, 0),
                BindingContext = item
            };

            // The command is assigned after the button is added, always using the control's
            // current FilterTappedCommand.
            Filters.Children.Add(button);

            button.Command = FilterTappedCommand;
        }
    }
}
