/*
 * A Xamarin.Forms view that exposes a selection flag, a command with its parameter, a device name,
 * an image path and a location-sharing flag as bindable properties, for its compiled XAML and its
 * parent pages to bind to. Each property follows one pattern: a static BindableProperty holds the
 * value with two-way binding by default, and a CLR wrapper reads it through GetValue and writes it
 * through SetValue. The wrapper setters return early on an unchanged value. Bindings set through
 * the BindableProperty directly, so those checks apply only to code that assigns the CLR property.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Forms;
using DalleVik.Portable.Behaviors;

namespace DalleVik.Portable.Controls.GroupRide
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GroupRideDeviceControl : ContentView
    {
        /// <summary>
        /// With TwoWay as the default mode, a change made inside the view flows back to the bound
        /// source without the binding saying so.
        /// </summary>
        public static readonly BindableProperty IsSelectedProperty = BindableProperty.Create(
            propertyName: "IsSelected",
            returnType: typeof(bool),
            declaringType: typeof(GroupRideDeviceControl),
            defaultValue: false, defaultBindingMode: BindingMode.TwoWay);

        public bool IsSelected
        {
            get => (bool)GetValue(IsSelectedProperty);
            set
            {
                // An equal value returns before SetValue, so assigning true twice in code raises
                // no second notification.
                if (IsSelected == value)
                    return;

                SetValue(IsSelectedProperty, value);
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        public static readonly BindableProperty CommandProperty = BindableProperty.Create(
            propertyName: "Command",
            returnType: typeof(ICommand),
            declaringType: typeof(GroupRideDeviceControl),
            defaultValue: default(ICommand), defaultBindingMode: BindingMode.TwoWay);

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set
            {
                // The static object.Equals treats two nulls as equal, so clearing an already null
                // command does nothing.
                if (Equals(Command, value))
                    return;

                SetValue(CommandProperty, value);
                OnPropertyChanged(nameof(Command));
            }
        }


        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(
            propertyName: "CommandParameter",
            returnType: typeof(object),
            declaringType: typeof(GroupRideDeviceControl),
            defaultValue: default(object), defaultBindingMode: BindingMode.TwoWay);

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set
            {
                if (Equals(CommandParameter, value))
                    return;

                SetValue(CommandParameterProperty, value);
                OnPropertyChanged(nameof(CommandParameter));
            }
        }

        public static readonly BindableProperty DeviceNameProperty = BindableProperty.Create(
            propertyName: "DeviceName",
            returnType: typeof(string),
            declaringType: typeof(GroupRideDeviceControl),
            defaultValue: default(string), defaultBindingMode: BindingMode.TwoWay);

        public string DeviceName
        {
            get => (string)GetValue(DeviceNameProperty);
            set
            {
                // The comparison is ordinal and case-sensitive, so changing "Bike" to "bike"
                // counts as a change and is stored.
                if (string.Equals(DeviceName, value, StringComparison.Ordinal))
                    return;

                SetValue(DeviceNameProperty, value);
                OnPropertyChanged(nameof(DeviceName));
            }
        }


        /// <summary>
        /// The value is typed as a string path, not a Xamarin.Forms ImageSource, so bound values
        /// must be strings.
        /// </summary>
        public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create(
            propertyName: "ImageSource",
            returnType: typeof(string),
            declaringType: typeof(GroupRideDeviceControl),
            defaultValue: default(string), defaultBindingMode: BindingMode.TwoWay);

        public string ImageSource
        {
            get => (string)GetValue(ImageSourceProperty);
            set
            {
                // Ordinal comparison as for DeviceName: a null and an empty string differ, so each
                // is stored.
                if (string.Equals(ImageSource, value, StringComparison.Ordinal))
                    return;

                SetValue(ImageSourceProperty, value);
                OnPropertyChanged(nameof(ImageSource));
            }
        }

        public static readonly BindableProperty IsSharingLocationProperty = BindableProperty.Create(
            propertyName: "IsSharingLocation",
            returnType: typeof(bool),
            declaringType: typeof(GroupRideDeviceControl),
            defaultValue: false, defaultBindingMode: BindingMode.TwoWay);

        public bool IsSharingLocation
        {
            get => (bool)GetValue(IsSharingLocationProperty);
            set
            {
                if (IsSharingLocation == value)
                    return;

                SetValue(IsSharingLocationProperty, value);
                OnPropertyChanged(nameof(IsSharingLocation));
            }
        }

        /// <summary>
        /// InitializeComponent loads the XAML compiled through XamlCompilation, building the child
        /// views before any bound values reach them.
        /// </summary>
        public GroupRideDeviceControl()
        {
            InitializeComponent();
        }
    }
}
