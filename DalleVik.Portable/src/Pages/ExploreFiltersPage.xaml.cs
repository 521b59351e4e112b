/*
 * Code-behind for a XAML page; the constructor only builds the markup-declared interface.
 */
using DalleVik.Portable.PageModels;
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    public partial class ExploreFiltersPage : PageBase
    {
        public ExploreFiltersPage()
        {
            InitializeComponent();
        }
    }
}
