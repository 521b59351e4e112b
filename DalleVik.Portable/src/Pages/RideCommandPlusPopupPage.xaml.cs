/*
 * Code-behind whose constructor only loads the page's XAML-declared layout.
 */
using Xamarin.Forms;
using DalleVik.Portable.PageModels;

namespace DalleVik.Portable.Pages
{
    public partial class RideCommandPlusPopupPage
    {
        public RideCommandPlusPopupPage()
        {
            // Must run before any named XAML element on this page is used.
            InitializeComponent();
        }
    }
}
