/*
 * Code-behind for a compiled XAML ContentView; its constructor only loads the view's markup.
 */
using Polaris.ConnectedVehicle.Contracts;
using Prism.Navigation;
using DalleVik.Portable.Common;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Services;
using Splat;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace DalleVik.Portable.Controls.Garage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GarageMaintenanceTabControl : ContentView
    {
        public GarageMaintenanceTabControl()
        {
            // Builds the children declared in XAML, so any code that uses named elements must come
            // after this call.
            InitializeComponent();
        }
    }
}
