/*
 * Page code-behind that only loads its XAML-declared UI when constructed.
 */
namespace DalleVik.Portable.Pages
{
    public partial class GarageListPage : PageBase
    {
        public GarageListPage()
        {
            InitializeComponent();
        }
    }
}
