/*
 * Draws a circular gauge: a background circle image, an icon and a progress spinner are stacked in
 * one square cell, with a bold caption below. Five bindable properties, all two-way by default,
 * are registered in the static constructor. Each public setter skips equal values, stores the
 * value with SetValue and raises a change notification. The property's changed callback then
 * pushes the value onto the matching child view. Percent is taken as 0–100 and handed to the
 * spinner as a fraction, and ShowError only swaps the spinner between green and red.
 */
using Xamarin.Forms;

namespace DalleVik.Portable.Controls
{
    public class VehicleGauge : Grid
    {
        /// <summary>
        /// These are filled by the static constructor, which runs before any instance is built or
        /// any public getter below is read. So they are already set when the instance constructor
        /// calls GetValue.
        /// </summary>
        private static BindableProperty labelTextProperty;
        private static BindableProperty labelVisibilityProperty;
        private static BindableProperty percentProperty;
        private static BindableProperty showerrorProperty;
        private static BindableProperty iconSourceProperty;

        private Label label;
        private ProgressSpinner spinner;
        private Image icon;

        public VehicleGauge()
        {
            // Every size below derives from this radius: the background circle and the first grid
            // row are 30 × 2.4 = 72 units, which leaves room around the spinner ring.
            var spinnerRadiusValue = 30.0;

            this.spinner = new ProgressSpinner()
            {
                Color = ColorPalette.VehicleNotificationGreen,
                Radius = spinnerRadiusValue,
                Thickness = 6,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };

            Image backgroundCircle = new Image()
            {
                Source = "CircleButton.png",
                WidthRequest = spinnerRadiusValue * 2.4,
                HeightRequest = spinnerRadiusValue * 2.4,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            // IconSource reads the bindable property here, so the icon starts with that property's
            // default, an empty string, until a value is set.
            this.icon = new Image()
            {
                Source = IconSource,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };

            this.label = new Label()
            {
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.NoWrap,
                FontSize = 15
            };

            // Row 0 is a fixed 72-unit square that holds the stacked visuals; row 1 sizes itself
            // to the caption.
            this.RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition{ Height = new GridLength(spinnerRadiusValue*2.4, GridUnitType.Absolute) },
                new RowDefinition{ Height = new GridLength(1, GridUnitType.Auto) }
            };

            // All three share cell (0,0), and later children are drawn over earlier ones. So the
            // spinner ring sits on top of the icon, which sits on the circle.
            this.Children.Add(backgroundCircle, 0, 0);
            this.Children.Add(this.icon, 0, 0);
            this.Children.Add(this.spinner, 0, 0);
            this.Children.Add(this.label, 0, 1);

            // This matches the Percent default of 0, since the changed callback does not run for a
            // default value.
            this.spinner.Percent = 0f;
        }

        public static BindableProperty LabelTextProperty
        {
            get { return labelTextProperty; }
        }

        public static BindableProperty LabelVisibilityProperty
        {
            get { return labelVisibilityProperty; }
        }

        public static BindableProperty PercentProperty
        {
            get { return percentProperty; }
        }

        public static BindableProperty ShowErrorProperty
        {
            get { return showerrorProperty; }
        }

        public static BindableProperty IconSourceProperty
        {
            get { return iconSourceProperty; }
        }

        public string LabelText
        {
            get { return (string)GetValue(LabelTextProperty); }
            set
            {
                // Returning early on an equal value also means the changed callback's own
                // assignment back to this property does not call SetValue a second time.
                if (this.LabelText == value)
                    return;
                 
                SetValue(LabelTextProperty, value);
                OnPropertyChanged(nameof(LabelText));
            }
        }

        public bool LabelVisibility
        {
            get { return (bool)GetValue(LabelVisibilityProperty); }
            set
            {
                if (this.LabelVisibility == value)
                    return;
                SetValue(LabelVisibilityProperty, value);
                OnPropertyChanged(nameof(LabelVisibility));
            }
        }

        public double Percent
        {
            get { return (double)GetValue(PercentProperty); }
            set
            {
                if (this.Percent == value)
                    return;
                SetValue(PercentProperty, value);
                OnPropertyChanged(nameof(Percent));
            }
        }

        public bool ShowError
        {
            get { return (bool)GetValue(ShowErrorProperty); }
            set
            {
                if (this.ShowError == value)
                    return;
                SetValue(ShowErrorProperty, value);
                OnPropertyChanged(nameof(ShowError));
            }
        }

        public string IconSource
        {
            get { return (string)GetValue(IconSourceProperty); }
            set
            {
                if (this.IconSource == value)
                    return;
                SetValue(IconSourceProperty, value);
                OnPropertyChanged(nameof(IconSource));
            }
        }

        static VehicleGauge()
        {
            // Each changed callback first writes the value back through the CLR property, which
            // returns at once because GetValue already holds it, then copies it onto the child
            // view. Defaults do not invoke callbacks, so label.Text stays unset until LabelText
            // gets a value other than the empty default.
            labelTextProperty = BindableProperty.Create(
               propertyName: "LabelText",
               returnType: typeof(string),
               declaringType: typeof(VehicleGauge),
               defaultValue: string.Empty,
               defaultBindingMode: BindingMode.TwoWay,
               validateValue: null,
               propertyChanged: (bindable, oldValue, newValue) =>
               {
                   (bindable as VehicleGauge).LabelText = newValue as string;
                   (bindable as VehicleGauge).label.Text = newValue as string;
               });

            labelVisibilityProperty = BindableProperty.Create(
                propertyName: "LabelVisibility",
                returnType: typeof(bool),
                declaringType: typeof(VehicleGauge),
                defaultValue: true,
                defaultBindingMode: BindingMode.TwoWay,
                validateValue: null,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    (bindable as VehicleGauge).LabelVisibility = (bool)newValue;
                    (bindable as VehicleGauge).label.IsVisible = (bool)newValue;
                });

            percentProperty = BindableProperty.Create(
                propertyName: "Percent",
                returnType: typeof(double),
                declaringType: typeof(VehicleGauge),
                defaultValue: 0.0,
                defaultBindingMode: BindingMode.TwoWay,
                validateValue: null,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    // The property is in percent and the spinner takes a fraction, so 75 becomes
                    // 0.75f. Nothing clamps the value, so numbers outside 0–100 pass straight
                    // through to the spinner.
                    var percent = (double)newValue;

                    (bindable as VehicleGauge).Percent = percent;
                    (bindable as VehicleGauge).spinner.Percent = (float)(percent / 100.0);
                });

            // Unlike the other callbacks, this one does not write back to the CLR property. The
            // default of false matches the green the constructor already applied.
            showerrorProperty = BindableProperty.Create(
                propertyName: "ShowError",
                returnType: typeof(bool),
                declaringType: typeof(VehicleGauge),
                defaultValue: false,
                defaultBindingMode: BindingMode.TwoWay,
                validateValue: null,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    // True recolours the spinner red. False restores the normal green.
                    if ((bool)newValue)
                    {
                        (bindable as VehicleGauge).spinner.Color = ColorPalette.VehicleNotificationRed;
                    }
                    else
                    {
                        (bindable as VehicleGauge).spinner.Color = ColorPalette.VehicleNotificationGreen;
                    }
                });

            iconSourceProperty = BindableProperty.Create(
                propertyName: "IconSource",
                returnType: typeof(string),
                declaringType: typeof(VehicleGauge),
                defaultValue: string.Empty,
                defaultBindingMode: BindingMode.TwoWay,
                validateValue: null,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    var iconSource = newValue as string;

                    (bindable as VehicleGauge).IconSource = iconSource;
                    (bindable as VehicleGauge).icon.Source = iconSource;
                });
        }
    }
}
