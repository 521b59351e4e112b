/*
 * A XAML-compiled page whose constructor only loads its markup-defined UI.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactMessagePage : PageBase
    {
        public ContactMessagePage()
        {
            // Creates the controls declared in the page's XAML.
            InitializeComponent();
        }
    }
}
