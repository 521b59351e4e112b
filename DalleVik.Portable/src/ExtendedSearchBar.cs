/*
 * Extends the search bar with bindable appearance settings (bar background, icon color, cancel
 * button visibility and a bar style) and two command slots, one for text changes and one for
 * cancelling, plus a way to request focus on a later turn of the main thread. The class never
 * reads the settings or runs the commands itself; it only stores them and announces changes,
 * leaving their use to other code. Each setter checks the current value first, so setting a value
 * it already holds raises nothing.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace DalleVik.Portable
{
    public class ExtendedSearchBar : SearchBar
    {

        /// <summary>
        /// The empty constructor leaves every setting at its registered default.
        /// </summary>
        public ExtendedSearchBar()
        {
        }

        /// <summary>
        /// Focuses on the next main-loop turn, so the call works while the page is still appearing.
        /// </summary>
        public void ForceFocus() => Device.BeginInvokeOnMainThread(() => Focus());
        /// <summary>
        /// Both colors default to Color.Default, the Forms value for no explicit color.
        /// </summary>
        public static readonly BindableProperty BarBackgroundColorProperty = BindableProperty.Create("BarBackgroundColor", typeof(Color), typeof(ExtendedSearchBar), Color.Default);

        public Color BarBackgroundColor
        {
            get => (Color)GetValue(BarBackgroundColorProperty);
            set
            {
                if (BarBackgroundColor == value)
                    return;
                SetValue(BarBackgroundColorProperty, value);
                OnPropertyChanged(nameof(BarBackgroundColor));
            }
        }

        public static readonly BindableProperty IconColorProperty = BindableProperty.Create("IconColor", typeof(Color), typeof(ExtendedSearchBar), Color.Default);

        public Color IconColor
        {
            get => (Color)GetValue(IconColorProperty);
            set
            {
                if (IconColor == value)
                    return;
                SetValue(IconColorProperty, value);
                OnPropertyChanged(nameof(IconColor));
            }
        }

        /// <summary>
        /// Unlike the color and style settings, this one starts as true rather than a default
        /// member, so anything reading it sees the cancel button enabled until a binding or setter
        /// assigns false.
        /// </summary>
        public static readonly BindableProperty ShowCancelButtonProperty = BindableProperty.Create("ShowCancelButton", typeof(bool), typeof(ExtendedSearchBar), true);

        public bool ShowCancelButton
        {
            get => (bool)GetValue(ShowCancelButtonProperty);
            set
            {
                if (ShowCancelButton == value)
                    return;
                SetValue(ShowCancelButtonProperty, value);
                OnPropertyChanged(nameof(ShowCancelButton));
            }
        }


        /// <summary>
        /// The registered name is a string literal and must stay identical to the property name, or
        /// bindings by name will not reach it.
        /// </summary>
        public static readonly BindableProperty SearchBarStyleProperty = BindableProperty.Create("SearchBarStyle", 
                                                                                                typeof(SearchBarStyle), 
                                                                                                typeof(ExtendedSearchBar),
                                                                                                SearchBarStyle.Default);

        public SearchBarStyle SearchBarStyle
        {
            get => (SearchBarStyle)GetValue(SearchBarStyleProperty);

            set
            {
                if (SearchBarStyle == value)
                    return;
                SetValue(SearchBarStyleProperty, value);
                OnPropertyChanged(nameof(SearchBarStyle));
            }
        }

        /// <summary>
        /// Defaults to null, so any code that executes this command has to handle a missing
        /// command.
        /// </summary>
        public static readonly BindableProperty TextChangedCommandProperty = BindableProperty.Create(propertyName: nameof(TextChangedCommand),
                                                                                                     returnType: typeof(ICommand),
                                                                                                     declaringType: typeof(ExtendedSearchBar),
                                                                                                     defaultValue: default(ICommand));
        public ICommand TextChangedCommand
        {
            get => (ICommand)GetValue(TextChangedCommandProperty);
            set
            {
                // Commands are compared with object.Equals, so assigning the same instance again,
                // or null when it is already null, is ignored.
                if (Equals(TextChangedCommand, value))
                    return;
                SetValue(TextChangedCommandProperty, value);
                OnPropertyChanged(nameof(TextChangedCommand));
            }
        }

        public static readonly BindableProperty CancelledCommandProperty = BindableProperty.Create(propertyName: nameof(CancelledCommand),
                                                                                                   returnType: typeof(ICommand),
                                                                                                   declaringType: typeof(ExtendedSearchBar),
                                                                                                   defaultValue: default(ICommand));
        /// <summary>
        /// Like TextChangedCommand, this only holds the command; nothing in this class attaches it
        /// to an event of the bar.
        /// </summary>
        public ICommand CancelledCommand
        {
            get => (ICommand)GetValue(CancelledCommandProperty);
            set
            {
                if (Equals(CancelledCommand, value))
                    return;
                SetValue(CancelledCommandProperty, value);
                OnPropertyChanged(nameof(CancelledCommand));
            }
        }
    }
}
