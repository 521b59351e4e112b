/*
 * Wraps a map image and a show-on-map button in one reusable control with two bindable properties.
 * Each property forwards its value to a named child element built by InitializeComponent. The
 * forwarding happens in the property-changed callbacks, so a value reaches the child whether it
 * comes through the CLR setter or from a binding.
 */
using System.Windows.Input;
using DalleVik.Portable.Converters;
using DalleVik.Portable.Effects;
using Xamarin.Forms;

namespace DalleVik.Portable.Controls
{
    public partial class ActivityPageDetailMapControl
    {
        /// <summary>
        /// The changed callback copies each new command onto the button, so tapping the button runs
        /// whatever command the page binds here. A null value clears the button's command.
        /// </summary>
        public static readonly BindableProperty ShowMapCommandProperty = BindableProperty.Create(
            nameof(ShowMapCommand),
            typeof(ICommand),
            typeof(ActivityPageDetailMapControl),
            null,
            BindingMode.OneWay,
            null,
            ShowMapCommandPropertyChangedHandler);

        public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create(
            nameof(ImageSource),
            typeof(ImageSource),
            typeof(ActivityPageDetailMapControl),
            null,
            BindingMode.OneWay,
            null,
            ImageSourcePropertyChangedHandler);

        public ActivityPageDetailMapControl()
        {
            InitializeComponent();
        }

        public ICommand ShowMapCommand
        {
            get => (ICommand) GetValue(ShowMapCommandProperty);
            set
            {
                // Skipping an equal value avoids a redundant SetValue and a redundant
                // property-changed notification.
                if (Equals(ShowMapCommand, value))
                {
                    return;
                }

                SetValue(ShowMapCommandProperty, value);
                OnPropertyChanged();
            }
        }

        public ImageSource ImageSource
        {
            get => (ImageSource) GetValue(ImageSourceProperty);
            set
            {
                if (Equals(ImageSource, value))
                {
                    return;
                }

                SetValue(ImageSourceProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Runs after the stored value changes, including when a binding sets it directly without
        /// calling the CLR setter. That is why the forwarding to the child lives here rather than
        /// in the setter.
        /// </summary>
        private static void ShowMapCommandPropertyChangedHandler(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as ActivityPageDetailMapControl).showOnMapButton.Command = (ICommand) newValue;
        }

        private static void ImageSourcePropertyChangedHandler(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as ActivityPageDetailMapControl).mapImage.Source = (ImageSource) newValue;
        }
    }
}
