/*
 * Loads the page's XAML layout and binds it to the page model, which is also handed to the base
 * page.
 */
using DalleVik.Portable.I18n;
using DalleVik.Portable.PageModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.CommunityToolkit.Effects;
using DalleVik.Portable.Converters;

namespace DalleVik.Portable.Pages
{
    public partial class DiagnosticCodesListPage : PageBase
    {
        public DiagnosticCodesListPage (DiagnosticCodesListPageModel pageModel) : base (pageModel)
        {
            InitializeComponent ();

            // Set after InitializeComponent so the XAML-created controls inherit this binding
            // context.
            BindingContext = pageModel;
        }
    }
}
