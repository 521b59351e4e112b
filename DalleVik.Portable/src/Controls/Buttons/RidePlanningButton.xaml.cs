/*
 * A Xamarin.Forms grid control that shows a ride-planning entry with text, an optional stop number
 * and an optional delete icon. Each value is a two-way bindable property whose CLR setter skips
 * equal values before storing them. Changes to IsDelete, ShowStopNumber and StopColor, whether
 * made through a setter or a binding, go through one static handler that recomputes the control's
 * width and the delete icon's margin.
 */
using System.Windows.Input;
using DalleVik.Portable.Effects;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Controls.Buttons {
    public partial class RidePlanningButton : Grid {
        /// <summary>
        /// Command, CommandParameter, StopNumberText and Text have no change callback, so setting
        /// them never triggers the width and margin logic.
        /// </summary>
        public static readonly BindableProperty CommandProperty = BindableProperty.Create("Command", typeof(ICommand), typeof(RidePlanningButton), null, BindingMode.TwoWay);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create("CommandParameter", typeof(object), typeof(RidePlanningButton), null, BindingMode.TwoWay);
        public static readonly BindableProperty StopNumberTextProperty = BindableProperty.Create("StopNumberText", typeof(string), typeof(RidePlanningButton), null, BindingMode.TwoWay);
        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(RidePlanningButton), null, BindingMode.TwoWay);

        /// <summary>
        /// These three properties share RidePlanningButtonPropertyChangedHandler, so a change to
        /// any one of them reruns UpdateDisplay.
        /// </summary>
        public static readonly BindableProperty IsDeleteProperty = BindableProperty.Create("IsDelete", typeof(bool), typeof(RidePlanningButton), null, BindingMode.TwoWay, propertyChanged: RidePlanningButtonPropertyChangedHandler);
        public static readonly BindableProperty ShowStopNumberProperty = BindableProperty.Create("ShowStopNumber", typeof(bool), typeof(RidePlanningButton), null, BindingMode.TwoWay, propertyChanged: RidePlanningButtonPropertyChangedHandler);
        /// <summary>
        /// StopColor starts as ColorPalette.ButtonDisabled until a caller or binding supplies
        /// another color.
        /// </summary>
        public static readonly BindableProperty StopColorProperty = BindableProperty.Create("StopColor", typeof(Color), typeof(RidePlanningButton), ColorPalette.ButtonDisabled, BindingMode.TwoWay, propertyChanged: RidePlanningButtonPropertyChangedHandler);

        public RidePlanningButton()
        {
            // InitializeComponent must run first, because it creates the named XAML elements such
            // as stack and DeleteIcon that the next line and UpdateDisplay use.
            InitializeComponent();

            // The Android platform-specific elevation of 10 takes effect only on Android.
            stack.On<Android>().SetElevation(10f);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set
            {
                // The static Equals also accepts nulls, so clearing an already-null command
                // returns here without storing anything or raising a notification.
                if (Equals(Command, value))
                {
                    return;
                }

                SetValue(CommandProperty, value);
                // With no argument, OnPropertyChanged takes the caller's member name, here
                // Command.
                OnPropertyChanged();
            }
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set
            {
                if (Equals(CommandParameter, value))
                {
                    return;
                }

                SetValue(CommandParameterProperty, value);
                OnPropertyChanged();
            }
        }
        public string Text
        {
            get => (string)GetValue(TextProperty);
            set
            {
                if (Equals(Text, value))
                {
                    return;
                }

                SetValue(TextProperty, value);
                OnPropertyChanged();
            }
        }

        public string StopNumberText
        {
            get => (string)GetValue(StopNumberTextProperty);
            set
            {
                if (Equals(StopNumberText, value))
                {
                    return;
                }

                SetValue(StopNumberTextProperty, value);
                OnPropertyChanged();
            }
        }

        public bool IsDelete
        {
            get => (bool)GetValue(IsDeleteProperty);
            set
            {
                // Comparing values first means setting IsDelete to its current value never reaches
                // SetValue, so the change handler does not run.
                if (IsDelete == value)
                {
                    return;
                }

                SetValue(IsDeleteProperty, value);
                OnPropertyChanged();
            }
        }

        public bool ShowStopNumber
        {
            get => (bool)GetValue(ShowStopNumberProperty);
            set
            {
                if (ShowStopNumber == value)
                {
                    return;
                }

                SetValue(ShowStopNumberProperty, value);
                OnPropertyChanged();
            }
        }

        public Color StopColor
        {
            get => (Color)GetValue(StopColorProperty);
            set
            {
                // Color equality compares the color's values, so a new Color with the same
                // components counts as unchanged.
                if (StopColor == value)
                {
                    return;
                }

                SetValue(StopColorProperty, value);
                OnPropertyChanged();
            }
        }

        #region methods

        private void UpdateDisplay()
        {
            // For example, with IsDelete true and ShowStopNumber false, the width becomes 44 and
            // the icon gets 6 units of margin on the left and right. Any other combination leaves
            // the width and margin as they already are.
            if (IsDelete && !ShowStopNumber)
            {
                WidthRequest = 44;
                DeleteIcon.Margin = new Thickness(6, 0, 6, 0);
            }
        }

        /// <summary>
        /// The handler is static because BindableProperty callbacks are, so it casts the bindable
        /// back to the control that changed.
        /// </summary>
        private static void RidePlanningButtonPropertyChangedHandler(BindableObject bindable, object oldValue, object newValue)
        {
            ((RidePlanningButton)bindable).UpdateDisplay();            
        }
        #endregion
    }
}
