using Xamarin.Forms;

namespace DalleVik.Portable.Controls.VehicleHealth
{
    /// <summary>
    /// Vehicle health row of the tire pressures: the gauge's name and its readings text.
    /// </summary>
    public class TirePressureGaugesValuesControl : GaugesValuesDefaultControl
    {
        public TirePressureGaugesValuesControl()
        {
            var name = new Label { FontAttributes = FontAttributes.Bold };
            name.SetBinding(Label.TextProperty, "VehicleHealthValue.DisplayName");
            var readings = new Label();
            readings.SetBinding(Label.TextProperty, "Text");
            Content = new StackLayout { Padding = new Thickness(0, 15), VerticalOptions = LayoutOptions.Center, Children = { name, readings } };
        }
    }
}
