/*
 * Code-behind for a StackLayout search row whose layout comes from compiled XAML, loaded by
 * InitializeComponent.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchNearbyItemTemplate : Xamarin.Forms.StackLayout
    {
        public SearchNearbyItemTemplate()
        {
            InitializeComponent();
        }
    }
}
