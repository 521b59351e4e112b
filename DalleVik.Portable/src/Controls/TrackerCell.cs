/*
 * Builds a list cell showing a tracker group's name and description, with a join/leave button, a
 * lock image and a chevron, laid out in a four-column grid above a one-unit separator row. The
 * static bindable properties reach the inner controls only through their change callbacks, which
 * copy each new value onto the matching child. Those callbacks dereference fields that the
 * constructor fills, so they rely on the constructor having run first.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace DalleVik.Portable.Controls
{
    public class TrackerCell : ViewCell
    {
        /// <summary>
        /// Forwards the bound command to the join/leave button, cast from the declared CommandEx
        /// type to ICommand. The registered name is the string "Command", not the field name; the
        /// other properties likewise register under the name of the child property they feed.
        /// </summary>
        public static BindableProperty ButtonCommandProperty = BindableProperty.Create("Command", typeof(CommandEx), typeof(TrackerCell), null, BindingMode.OneWay, null, new BindableProperty.BindingPropertyChangedDelegate((bindable, oldValue, newValue) => {
            ((TrackerCell)bindable).buttonJoinLeave.Command = (ICommand)newValue;
        }));

        /// <summary>
        /// Shows or hides the join/leave button; with the default of false and no binding, the
        /// button keeps the hidden state set in the constructor.
        /// </summary>
        public static BindableProperty ButtonVisibleProperty = BindableProperty.Create("IsVisible", typeof(bool), typeof(TrackerCell), false, BindingMode.OneWay, null, new BindableProperty.BindingPropertyChangedDelegate((bindable, oldValue, newValue) => {
            ((TrackerCell)bindable).buttonJoinLeave.IsVisible = (bool)newValue;
        }));

        public static BindableProperty GroupDescriptionTextProperty = BindableProperty.Create("Text", typeof(string), typeof(TrackerCell), string.Empty, BindingMode.OneWay, null, new BindableProperty.BindingPropertyChangedDelegate((bindable, oldValue, newValue) => {
            ((TrackerCell)bindable).groupDescription.Text = (string)newValue;
        }));

        /// <summary>
        /// Registered under the same "Text" name as the description property above, but each
        /// callback writes to its own label.
        /// </summary>
        public static BindableProperty GroupNameTextProperty = BindableProperty.Create("Text", typeof(string), typeof(TrackerCell), string.Empty, BindingMode.OneWay, null, new BindableProperty.BindingPropertyChangedDelegate((bindable, oldValue, newValue) => {
            ((TrackerCell)bindable).groupName.Text = (string)newValue;
        }));

        /// <summary>
        /// Writes to whatever image ImageLock currently holds, so replacing ImageLock redirects
        /// this and the source callback to the new image.
        /// </summary>
        public static BindableProperty IsPasscodeRequiredProperty = BindableProperty.Create("IsVisible", typeof(bool), typeof(TrackerCell), false, BindingMode.OneWay, null, new BindableProperty.BindingPropertyChangedDelegate((bindable, oldValue, newValue) => {
            ((TrackerCell)bindable).ImageLock.IsVisible = (bool)newValue;
        }));

        public static BindableProperty LockImageSourceProperty = BindableProperty.Create("Source", typeof(ImageSource), typeof(TrackerCell), null, BindingMode.OneWay, null, new BindableProperty.BindingPropertyChangedDelegate((bindable, oldValue, newValue) => {
            ((TrackerCell)bindable).ImageLock.Source = (ImageSource)newValue;
        }));

        private Label groupDescription;
        private Label groupName;

        private Button buttonJoinLeave;

        private Image imageLock;
        /// <summary>
        /// Raises a change notification only when a different instance is assigned, compared with
        /// object.Equals. The grid keeps the image added in the constructor; assigning a new one
        /// does not place it in the layout.
        /// </summary>
        public Image ImageLock
        {
            get
            {
                return imageLock;
            }
            set
            {
                if (object.Equals(imageLock, value))
                {
                    return;
                }
                imageLock = value;
                OnPropertyChanged("ImageLock");
            }
        }

        private bool isSelected;
        /// <summary>
        /// Stores the flag and notifies listeners when it changes; nothing in this class reads it
        /// for layout or drawing.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                if (isSelected == value)
                {
                    return;
                }
                isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        public TrackerCell()
        {
            AutomationId = "cellGroup";

            var grid = new Grid() { Padding = new Thickness(0, 0, 0, 0), HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, RowSpacing = 0, ColumnSpacing = 0 };

            // Column 0 (auto) holds the button, column 1 (star) the text and takes the leftover
            // width, column 2 is a fixed 25 units for the lock, and column 3 (auto) the chevron.
            grid.ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) },
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                new ColumnDefinition { Width = new GridLength(25, GridUnitType.Absolute) },
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) },
            };

            // The first row takes all remaining height for content; the second is fixed at 1 unit
            // for the separator.
            grid.RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) },
                new RowDefinition() { Height = new GridLength(1, GridUnitType.Absolute) },
            };

            groupName = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand, 
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.End,
                FontSize = FontHelper.Small,
                LineBreakMode = LineBreakMode.TailTruncation,
                AutomationId = "lblGroupName"
            };

            groupDescription = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand, 
                TextColor = ColorPalette.Gray,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Start,
                FontSize = FontHelper.Micro,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            // The 10-unit left padding separates the text from the button in column 0 when the
            // button is visible.
            var stack = new StackLayout
            {
                Padding = new Thickness(10, 0, 0, 0),
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand, 
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { groupName, groupDescription }
            };

            // Assigned through the property, so this first assignment also raises the ImageLock
            // change notification.
            ImageLock = new Image
            {
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 20,
                IsVisible = false
            };

            var chevron = new ChevronImage(LayoutOptions.End);

            buttonJoinLeave = new Controls.Buttons.ButtonSecondary
            {
                Text = StringResources.TrackerStatusJoinText,
                VerticalOptions = LayoutOptions.Center,
                IsVisible = false,
                Margin = new Thickness(3, 3, 3, 3),
                WidthRequest = 80
            };

            var separatorBar = new BoxView
            {
                BackgroundColor = Color.Gray,
                VerticalOptions = LayoutOptions.Start,
                HeightRequest = 1
            };

            grid.Children.Add(buttonJoinLeave, 0, 0);
            grid.Children.Add(stack, 1, 0);
            grid.Children.Add(ImageLock, 2, 0);
            grid.Children.Add(chevron, 3, 0);

            // Arguments are left, right, top, bottom: the bar spans columns 0 to 4, so all four
            // columns, and row 1 only, the 1-unit row.
            grid.Children.Add(separatorBar, 0, 4, 1, 2);

            View = grid;
        }
    }
}
