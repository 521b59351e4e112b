/*
 * Vertical stack that builds one row per ItemsSource item from RowTemplate. Each row is a grid
 * holding the template content, an inset separator line and a tap overlay. Setting ItemsSource
 * triggers a full rebuild through the property-changed handler. Changing RowTemplate or
 * RowTappedCommand does not rebuild, so RowTemplate must be set before ItemsSource. The overlay's
 * command and visibility are bound back to RowTappedCommand, so rows are tappable only while a
 * command is set.
 */
using System.Collections;
using System.Windows.Input;
using DalleVik.Portable.Controls.Buttons;
using DalleVik.Portable.Converters;
using Xamarin.Forms;

namespace DalleVik.Portable.Controls
{
    public class TemplatedItemsView : StackLayout
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(
               nameof(ItemsSource),
               typeof(IEnumerable),
               typeof(TemplatedItemsView),
               default(IEnumerable),
                BindingMode.OneWay,
               propertyChanged: ItemsSourcePropertyChangedHandler);

        public static readonly BindableProperty RowTappedCommandProperty =
            BindableProperty.Create(
               nameof(RowTappedCommand),
               typeof(ICommand),
               typeof(TemplatedItemsView),
               default(ICommand),
               BindingMode.OneWay);

        private ControlTemplate _rowTemplate;

        public TemplatedItemsView()
        {
            // Zero spacing leaves the separator lines as the only division between rows.
            Spacing = 0;
        }

        private static void ItemsSourcePropertyChangedHandler(BindableObject bindable, object oldValue, object newValue)
        {
            ((TemplatedItemsView)bindable).UpdateChildren();
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set
            {
                if (Equals(ItemsSource, value))
                    return;

                SetValue(ItemsSourceProperty, value);
                OnPropertyChanged(nameof(ItemsSource));
            }
        }

        public ICommand RowTappedCommand
        {
            get => (ICommand)GetValue(RowTappedCommandProperty);
            set
            {
                if (Equals(RowTappedCommand, value))
                    return;

                SetValue(RowTappedCommandProperty, value);
                OnPropertyChanged(nameof(RowTappedCommand));
            }
        }

        public ControlTemplate RowTemplate
        {
            get => _rowTemplate;
            set
            {
                if (Equals(_rowTemplate, value))
                    return;

                _rowTemplate = value;
                OnPropertyChanged(nameof(RowTemplate));
            }
        }

        /// <summary>
        /// Children are cleared before the null check, so a null ItemsSource leaves the view empty.
        /// </summary>
        public void UpdateChildren()
        {
            Children.Clear();
            // Both variables sit outside the loop so that after it they still refer to the last
            // row and its separator.
            Grid grid = null;
            BorderLine borderLine = null;

            if (ItemsSource == null)
                return;

            foreach (var item in ItemsSource)
            {
                // The item becomes the row's BindingContext, so the template's bindings resolve
                // against that item.
                grid = new Grid { RowSpacing = 0, BindingContext = item };

                grid.RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = 1 },
                };

                // A new content instance is created for each item. RowTemplate must be non-null
                // whenever the source has items.
                grid.Children.Add((View)RowTemplate.CreateContent());
                // The separator is inset 15 on the left and sits in the 1-unit second row.
                borderLine = new BorderLine { Margin = new Thickness(15, 0, 0, 0) };
                Grid.SetRow(borderLine, 1);
                grid.Children.Add(borderLine);

                // The overlay is added last in row 0, so it covers the content and receives taps.
                var clearButtonOverlay = new ClearButtonOverlay { VerticalOptions = LayoutOptions.FillAndExpand };
                clearButtonOverlay.SetBinding(Button.CommandProperty, new Binding(nameof(RowTappedCommand), source: this));
                // NotNullToBoolConverter hides the overlay while RowTappedCommand is null.
                clearButtonOverlay.SetBinding(IsVisibleProperty, new Binding(nameof(RowTappedCommand), BindingMode.Default, new NotNullToBoolConverter(), source: this));
                // The tapped row's item is passed to the command as its parameter.
                clearButtonOverlay.CommandParameter = item;
                grid.Children.Add(clearButtonOverlay);
                Children.Add(grid);
            }

            // When the source has items, the last row loses its inset separator and its second
            // grid row. Full-width lines are then added above the first row and below the last.
            // For example, three items give: line, row, row, row, line, with inset separators
            // under the first two rows only.
            if (grid != null)
            {
                grid.Children.Remove(borderLine);
                grid.RowDefinitions.RemoveAt(1);
                Children.Insert(0, new BorderLine());
                Children.Add(new BorderLine());
            }
        }
    }
}
