/*
 * Loads the page's compiled XAML layout, then binds the page to a newly created view model.
 */
#nullable disable

using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ValidateAppDataPage : PageBase
    {
        public ValidateAppDataPage()
        {
            InitializeComponent();
            // Each page instance creates its own view model.
            BindingContext = new ValidateAppDataViewModel();
        }
    }
}
