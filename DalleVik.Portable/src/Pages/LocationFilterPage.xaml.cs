/*
 * Code-behind for a compiled-XAML Xamarin.Forms page derived from PageBase; its constructor loads
 * the layout.
 */
using DalleVik.Portable.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocationFilterPage : PageBase
    {
        public LocationFilterPage()
        {
            // Named XAML elements stay null until this call creates them.
            InitializeComponent();
        }
    }
}
