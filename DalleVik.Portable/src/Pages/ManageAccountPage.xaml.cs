/*
 * Code-behind whose constructor loads the page's XAML-declared layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    public partial class ManageAccountPage : PageBase
    {
        public ManageAccountPage()
        {
            InitializeComponent ();
        }
    }
}
