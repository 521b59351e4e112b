/*
 * Xamarin.Forms page whose XAML markup is compiled at build time and loaded on construction.
 */
using DalleVik.Portable.PageModels;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MaintSchedPage : PageBase
    {
        public MaintSchedPage()
        {
            // Builds the XAML-declared controls, so named elements exist only after this call.
            InitializeComponent();
        }
    }
}
