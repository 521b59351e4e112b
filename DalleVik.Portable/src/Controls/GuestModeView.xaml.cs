/*
 * Loads the guest-mode layout from compiled XAML when constructed.
 */
using DalleVik.Portable.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GuestModeView : ContentView
    {
        public GuestModeView()
        {
            this.InitializeComponent();
        }
    }
}
