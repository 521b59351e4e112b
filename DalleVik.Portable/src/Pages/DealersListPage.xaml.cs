using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    /// <summary>
    /// The dealers near the rider (preferred ones first); a row shows the dealer's details.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DealersListPage : PageBase
    {
        public DealersListPage(PageModels.DealersListPageModel pageModel) : base(pageModel)
        {
            InitializeComponent();
        }
    }
}
