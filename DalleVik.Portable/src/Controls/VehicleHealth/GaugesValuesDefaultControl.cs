/*
 * Sets a control template and binds its labels to the gauge value in BindingContext. TappedCommand
 * is read from the BindingContext of the nearest ancestor CollectionView. TappedCommandParameter
 * is the row's own BindingContext.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace DalleVik.Portable.Controls.VehicleHealth
{
    /// <summary>
    /// Vehicle health row of one gauge value in the gauge tile template: its name, then its value
    /// with units. Tapping it runs the list's GaugeTappedCommand with the gauge value.
    /// </summary>
    public class GaugesValuesDefaultControl : ContentView
    {
        public static readonly BindableProperty TappedCommandProperty = BindableProperty.Create(nameof(TappedCommand), typeof(ICommand), typeof(GaugesValuesDefaultControl));

        public static readonly BindableProperty TappedCommandParameterProperty = BindableProperty.Create(nameof(TappedCommandParameter), typeof(object), typeof(GaugesValuesDefaultControl));

        public GaugesValuesDefaultControl()
        {
            ControlTemplate = new GaugesValuesControlTemplate();
            // FindAncestor resolves only once the control is inside a CollectionView; outside one,
            // TappedCommand stays null.
            SetBinding(TappedCommandProperty, new Binding("BindingContext.GaugeTappedCommand", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(CollectionView))));
            // "." binds to the BindingContext itself, here the gauge value item.
            this.SetBinding(TappedCommandParameterProperty, ".");
            var name = new Label { FontAttributes = FontAttributes.Bold };
            name.SetBinding(Label.TextProperty, "VehicleHealthValue.DisplayName");
            var value = new Label();
            // A null DisplayValue shows as "--", so null with the units "kPa" gives "-- kPa".
            value.SetBinding(Label.TextProperty, new MultiBinding
            {
                Bindings = { new Binding("DisplayValue") { TargetNullValue = "--" }, new Binding("VehicleHealthValue.DisplayUnits") },
                StringFormat = "{0} {1}"
            });
            Content = new StackLayout { Padding = new Thickness(0, 15), VerticalOptions = LayoutOptions.Center, Children = { name, value } };
        }

        public ICommand TappedCommand
        {
            get => (ICommand)GetValue(TappedCommandProperty);
            set => SetValue(TappedCommandProperty, value);
        }

        public object TappedCommandParameter
        {
            get => GetValue(TappedCommandParameterProperty);
            set => SetValue(TappedCommandParameterProperty, value);
        }
    }
}
