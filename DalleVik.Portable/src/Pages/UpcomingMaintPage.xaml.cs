/*
 * Code-behind for a PageBase page whose XAML is compiled at build time and whose constructor only
 * loads that markup.
 */
using DalleVik.Portable.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UpcomingMaintPage : PageBase
    {
        public UpcomingMaintPage()
        {
            // Builds the controls declared in the XAML, so named elements are null until this call
            // runs.
            InitializeComponent();
        }
    }
}
