/*
 * Code-behind for a StackLayout whose content is defined in compiled XAML and loaded by
 * InitializeComponent.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ParcelSummaryView : StackLayout
    {
        public ParcelSummaryView()
        {
            InitializeComponent();
        }
    }
}
