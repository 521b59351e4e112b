/*
 * Xamarin.Forms search page that calls ForceFocus on its search bar every time it appears.
 */
using DalleVik.Portable.Extensions;
using DalleVik.Portable.PageModels;
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    public partial class SearchV2Page : PageBase
    {
        public SearchV2Page()
        {
            InitializeComponent();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs after base.OnAppearing; the null-conditional skips the call when searchBar is
            // null.
            searchBar?.ForceFocus();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
    }
}
