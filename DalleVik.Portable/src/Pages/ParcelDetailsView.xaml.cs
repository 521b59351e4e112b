/*
 * Code-behind for a compiled XAML StackLayout whose constructor just loads its markup through
 * InitializeComponent.
 */
using Xamarin.Forms.Xaml;
using DalleVik.Portable.Converters;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ParcelDetailsView : Xamarin.Forms.StackLayout
    {
        public ParcelDetailsView()
        {
            InitializeComponent();
        }
    }
}
