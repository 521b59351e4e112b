/*
 * A list cell built in code: a bold name and a grey description stack on the left, with a switch
 * on the right. Every binding uses the cell itself as its source, so the labels and the switch
 * follow the cell's bindable properties rather than its BindingContext. A list template has to
 * bind those properties.
 */
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    /// <summary>
    /// Row of a nearby rider group: its name and description, and a switch that selects it.
    /// </summary>
    public class BuddyTrackCell : ViewCell
    {
        public static readonly BindableProperty GroupNameTextProperty = BindableProperty.Create(nameof(GroupNameText), typeof(string), typeof(BuddyTrackCell));

        public static readonly BindableProperty GroupDescriptionTextProperty = BindableProperty.Create(nameof(GroupDescriptionText), typeof(string), typeof(BuddyTrackCell));

        /// <summary>
        /// Two-way by default, so a binding that sets no mode on IsSelected still receives the
        /// switch's changes.
        /// </summary>
        public static readonly BindableProperty IsSelectedProperty = BindableProperty.Create(nameof(IsSelected), typeof(bool), typeof(BuddyTrackCell), false, BindingMode.TwoWay);

        public BuddyTrackCell()
        {
            var name = new Label { FontAttributes = FontAttributes.Bold };
            name.SetBinding(Label.TextProperty, new Binding(nameof(GroupNameText), source: this));
            var description = new Label { TextColor = Color.Gray };
            description.SetBinding(Label.TextProperty, new Binding(nameof(GroupDescriptionText), source: this));
            var selected = new Switch { VerticalOptions = LayoutOptions.Center };
            // Two-way, so flipping the switch writes IsSelected, and from there any two-way
            // binding on the cell gets the new value.
            selected.SetBinding(Switch.IsToggledProperty, new Binding(nameof(IsSelected), BindingMode.TwoWay, source: this));
            // The inner stack fills and expands, which pushes the switch to the right edge of the
            // row.
            View = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(15, 4),
                Children = { new StackLayout { Spacing = 0, HorizontalOptions = LayoutOptions.FillAndExpand, Children = { name, description } }, selected }
            };
        }

        public string GroupNameText
        {
            get => (string)GetValue(GroupNameTextProperty);
            set => SetValue(GroupNameTextProperty, value);
        }

        public string GroupDescriptionText
        {
            get => (string)GetValue(GroupDescriptionTextProperty);
            set => SetValue(GroupDescriptionTextProperty, value);
        }

        public bool IsSelected
        {
            get => (bool)GetValue(IsSelectedProperty);
            set => SetValue(IsSelectedProperty, value);
        }
    }
}
