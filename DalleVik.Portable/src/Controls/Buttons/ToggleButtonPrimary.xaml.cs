/*
 * Adds an on/off state through a bindable IsToggled property. Each change raises Toggled and
 * switches the visual state between ToggledOn and ToggledOff. When a toggled image path is set, it
 * also swaps the button image to that path on and restores the earlier file path off.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Controls.Buttons
{
    public partial class ToggleButtonPrimary
    {
        /// <summary>
        /// Defaults to false and is one-way; the change callback runs only when the stored value
        /// actually differs.
        /// </summary>
        public static BindableProperty IsToggledProperty = BindableProperty.Create(nameof(IsToggled),
            typeof(bool), typeof(ToggleButtonPrimary), false, BindingMode.OneWay, null, IsToggledChangedHandler);

        public event EventHandler<ToggledEventArgs> Toggled;

        /// <summary>
        /// File path of the image shown before toggling on, kept so it can be restored when toggled
        /// off.
        /// </summary>
        private string originalImageSource = string.Empty;

        public static BindableProperty ToggledImageSourceProperty = BindableProperty.Create(nameof(ToggledImageSource),
            typeof(string), typeof(ToggleButtonPrimary), string.Empty, BindingMode.Default);

        public ToggleButtonPrimary()
        {
            InitializeComponent();
        }

        public bool IsToggled
        {
            get => (bool) GetValue(IsToggledProperty);
            set
            {
                if (IsToggled == value)
                    return;

                SetValue(IsToggledProperty, value);
                OnPropertyChanged();
            }
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            // Applies the state on attach, so the look matches IsToggled even if it was never
            // changed and the callback never ran.
            VisualStateManager.GoToState(this, IsToggled ? "ToggledOn" : "ToggledOff");
        }

        private static void IsToggledChangedHandler(BindableObject bindable, object oldValue, object newValue)
        {
            var toggleButton = (ToggleButtonPrimary) bindable;
            var value = (bool) newValue;

            toggleButton.Toggled?.Invoke(toggleButton, new ToggledEventArgs(value));
            VisualStateManager.GoToState(toggleButton, value ? "ToggledOn" : "ToggledOff");

            // Images swap only when a toggled path is set; otherwise just the event and visual
            // state change.
            if (!string.IsNullOrWhiteSpace(toggleButton.ToggledImageSource))
            {
                if (value == true)
                {
                    if (toggleButton.ImageSource != null)
                    {
                        // Remembers the current image's file path before replacing it.
                        toggleButton.originalImageSource = ((FileImageSource) toggleButton.ImageSource).File;
                    }

                    toggleButton.ImageSource = toggleButton.ToggledImageSource;
                }
                else
                {
                    // Restores the saved path, which stays empty if there was no image when
                    // toggled on.
                    toggleButton.ImageSource = toggleButton.originalImageSource;
                }
            }
        }

        public string ToggledImageSource
        {
            get => (string) GetValue(ToggledImageSourceProperty);
            set
            {
                if (string.Equals(ToggledImageSource, value, StringComparison.Ordinal))
                    return;

                SetValue(ToggledImageSourceProperty, value);
                OnPropertyChanged();
            }
        }
    }
}
