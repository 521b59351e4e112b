/*
 * Hosts a XAML-compiled Xamarin.Forms page whose bindings resolve against the page model passed to
 * its constructor.
 */
using DalleVik.Portable.PageModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ValidateAppDataPage : PageBase
    {
        private ValidateAppDataPageModel pageModel;

        public ValidateAppDataPage(ValidateAppDataPageModel pageModel)
        {
            this.pageModel = pageModel;
            InitializeComponent();
            // Assigned after InitializeComponent, once the bindings declared in XAML exist.
            BindingContext = pageModel;
        }
    }
}
