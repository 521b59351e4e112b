/*
 * Code-behind that forwards each of four switch toggles to a matching command on the page model
 * held in BindingContext. The page keeps no state of its own, and the switch position is never
 * passed on, so each command receives null as its parameter.
 */
using DalleVik.Portable.PageModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BluetoothLEVehicleOptionsPage : ContentPage
    {
        public BluetoothLEVehicleOptionsPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Requires BindingContext to be a BluetoothLEVehicleOptionsPageModel: any other type makes
        /// the cast throw, and null fails at the command access.
        /// </summary>
        void SpoofValuesSwitch_Toggled(System.Object sender, Xamarin.Forms.ToggledEventArgs e)
        {
            ((BluetoothLEVehicleOptionsPageModel)BindingContext).SpoofValuesCommand.Execute(null);
        }

        void Ranger150Switch_Toggled(System.Object sender, Xamarin.Forms.ToggledEventArgs e)
        {
            ((BluetoothLEVehicleOptionsPageModel)BindingContext).VehicleAddedViaBleIsRanger150Command.Execute(null);
        }

        void RZR200Switch_Toggled(System.Object sender, Xamarin.Forms.ToggledEventArgs e)
        {
            ((BluetoothLEVehicleOptionsPageModel)BindingContext).VehicleAddedViaBleIsRZR200Command.Execute(null);
        }

        void IsHelmetAwareSwitch_Toggled(System.Object sender, Xamarin.Forms.ToggledEventArgs e)
        {
            ((BluetoothLEVehicleOptionsPageModel)BindingContext).VehicleIsHelmetAwareCommand.Execute(null);
        }
    }
}
