/*
 * Reusable Xamarin.Forms view that exposes two bindable properties, a show-on-map visibility flag
 * and a command of type CommandEx, for its layout to bind to. Each property's changed callback
 * writes the new value back through its setter, which skips equal values and otherwise stores the
 * value and raises property change.
 */
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Controls
{
    public partial class EventDetails : ContentView
    {
        public EventDetails()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Two-way flag that defaults to true; the changed callback casts the new value to bool and
        /// assigns it through the setter.
        /// </summary>
        public static BindableProperty ShowOnMapVisibleProperty = 
            BindableProperty.Create("ShowOnMapVisible",
                typeof(bool), 
                typeof(EventDetails), 
                true, 
                BindingMode.TwoWay, 
                propertyChanged: (bindable, oldValue, newValue) => ((EventDetails)bindable).ShowOnMapVisible = (bool)newValue);
        public bool ShowOnMapVisible
        {
            get=> (bool)GetValue(ShowOnMapVisibleProperty);
            set
            {
                // When reached from the changed callback, the stored value already equals value,
                // so this returns early and keeps SetValue from re-entering the callback.
                if (ShowOnMapVisible == value) return;
                SetValue(ShowOnMapVisibleProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Two-way command slot that defaults to null.
        /// </summary>
        public static BindableProperty ShowOnMapTappedCommandProperty = BindableProperty.Create("ShowOnMapTappedCommand",
            typeof(CommandEx),
            typeof(EventDetails),
            null,
            BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
                ((EventDetails) bindable).ShowOnMapTappedCommand = (CommandEx) newValue);
        public CommandEx ShowOnMapTappedCommand
        {
            get=> (CommandEx) GetValue(ShowOnMapTappedCommandProperty);
            set
            {
                // Static object.Equals tolerates null on either side, so clearing or first setting
                // the command needs no separate null check.
                if (Equals(ShowOnMapTappedCommand, value)) return;
                SetValue(ShowOnMapTappedCommandProperty, value);
                OnPropertyChanged();
            }
        }
    }
}
