/*
 * Code-behind for a Xamarin.Forms card view whose layout comes from XAML compiled at build time.
 */
namespace DalleVik.Portable.Controls.HomePageCards.RideCommandPlus {
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilationAttribute(XamlCompilationOptions.Compile)]
    public partial class ActivateRideCommandPlusCardControl : ContentView {
        
        public ActivateRideCommandPlusCardControl() {
            // Loads the XAML-defined content; skipping this call leaves the view empty.
            InitializeComponent();
        }
    }
}
