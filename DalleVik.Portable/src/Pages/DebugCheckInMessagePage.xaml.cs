/*
 * Code-behind that only loads its XAML layout, which is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DebugCheckInMessagePage
    {
        public DebugCheckInMessagePage()
        {
            InitializeComponent();
        }
    }
}
