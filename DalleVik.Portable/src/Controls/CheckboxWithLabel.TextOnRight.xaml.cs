/*
 * A checkbox control built on a Grid that shows a check image beside a text label and exposes its
 * state, text, layout side and a command through bindable properties. Changing IsChecked swaps the
 * image through the property's change callback. Changing TextOnRight rebuilds the two grid columns
 * and re-places the image and label. Each CLR setter ignores an unchanged value, otherwise it
 * stores the value and raises a change notification.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace DalleVik.Portable.Controls
{
    public partial class CheckboxWithLabel : Grid
    {
        public CheckboxWithLabel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Rebuilds the layout from scratch: both children are detached, the column list is
        /// replaced, and the children are re-added in the order TextOnRight asks for.
        /// </summary>
        void SetCheckboxColumns()
        {
            // Detaching first keeps each child from being added to the grid a second time when the
            // layout is rebuilt.
            root.Children.Remove(CheckedImage);
            root.Children.Remove(CheckedText);

            if(TextOnRight)
            {
                root.ColumnDefinitions.Clear();
                // With TextOnRight true, column 0 is a fixed 25 units for the image and column 1
                // takes all remaining width for the text; a 300-unit-wide grid gives the text 275.
                root.ColumnDefinitions.Add(new ColumnDefinition(){ Width = new GridLength(25)});
                root.ColumnDefinitions.Add(new ColumnDefinition(){ Width = new GridLength(1, GridUnitType.Star)});

                root.Children.Add(CheckedImage, 0, 0);
                root.Children.Add(CheckedText, 1, 0);
            }
            else
            {
                // Mirror of the branch above: text fills the left, star-sized column and the image
                // sits in a fixed 25-unit column on the right.
                root.ColumnDefinitions.Clear();
                root.ColumnDefinitions.Add(new ColumnDefinition(){ Width = new GridLength(1, GridUnitType.Star)});
                root.ColumnDefinitions.Add(new ColumnDefinition(){ Width = new GridLength(25)});

                root.Children.Add(CheckedText, 0, 0);
                root.Children.Add(CheckedImage, 1,0);
            }
        }
        
        void SetCheckboxImage()
        {
            CheckedImage.Source = IsChecked ? "checkbox_checked.png" : "checkbox_unchecked.png";
        }
        
        /// <summary>
        /// Uses the same value-to-file mapping as SetCheckboxImage, offered as a bindable-friendly
        /// read-only value.
        /// </summary>
        public string DisplayImage => IsChecked ? "checkbox_checked.png" : "checkbox_unchecked.png";

        public bool TextOnRight
        {
            get { return (bool)GetValue(TextOnRightProperty); }
            set
            {
                // An equal value returns early, so no SetValue call and no change notification
                // happen.
                if (TextOnRight == value)
                    return;

                SetValue(TextOnRightProperty, value);
                OnPropertyChanged();
            }
        }

        public string CheckboxText
        {
            get { return (string)GetValue(CheckboxTextProperty); }
            set
            {
                if (CheckboxText == value)
                    return;
                
                SetValue(CheckboxTextProperty, value);
                OnPropertyChanged();
            }
        }
        
        public static readonly BindableProperty CheckboxTappedCommandProperty = BindableProperty.Create(
            nameof(CheckboxTappedCommand), typeof(ICommand), typeof(CheckboxWithLabel), default(ICommand));

        public ICommand CheckboxTappedCommand
        {
            get { return (ICommand)GetValue(CheckboxTappedCommandProperty); }
            set
            {
                if (Equals(CheckboxTappedCommand, value))
                    return;

                SetValue(CheckboxTappedCommandProperty, value);
                OnPropertyChanged();
            }
        }
        
        /// <summary>
        /// The callback runs only when the stored value actually changes, so the default false does
        /// not trigger it.
        /// </summary>
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(
            nameof(IsChecked), typeof(bool), typeof(CheckboxWithLabel), default(bool),
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var control = (CheckboxWithLabel)bindable;
                control.SetCheckboxImage();
            });
        
        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set
            {
                if (IsChecked == value)
                    return;

                SetValue(IsCheckedProperty, value);
                // DisplayImage is computed from IsChecked, so listeners must be told it changed
                // too; this notification is raised only when this setter is used.
                OnPropertyChanged("DisplayImage");
                OnPropertyChanged();
            }
        }

        public static readonly BindableProperty CheckboxTextProperty = BindableProperty.Create(
            nameof(CheckboxText), typeof(string), typeof(CheckboxWithLabel), default(string));

        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(
            nameof(CommandParameter), typeof(object), typeof(CheckboxWithLabel), default(object));

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set
            {
                if (Equals(CommandParameter, value))
                    return;

                SetValue(CommandParameterProperty, value);
                OnPropertyChanged();
            }
        }
        
        /// <summary>
        /// As with IsChecked, the columns are rebuilt only on a real change, not for the default
        /// false.
        /// </summary>
        public static readonly BindableProperty TextOnRightProperty = BindableProperty.Create(
            nameof(TextOnRight), typeof(bool), typeof(CheckboxWithLabel), default(bool),
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var control = (CheckboxWithLabel)bindable;
                control.SetCheckboxColumns();
            });
    }
}
