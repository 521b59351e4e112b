/*
 * Builds the page's XAML view, then binds it to the page model that is also passed to the base
 * class.
 */
using DalleVik.Portable.PageModels;
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    public partial class DiagnosticCodesHistoryPage : PageBase
    {
        public DiagnosticCodesHistoryPage(DiagnosticCodesHistoryPageModel pageModel) : base(pageModel)
        {
            InitializeComponent();

            BindingContext = pageModel;
        }
    }
}
