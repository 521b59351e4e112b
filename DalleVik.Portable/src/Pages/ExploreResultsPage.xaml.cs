/*
 * Code-behind for a compiled XAML page that forwards its appearing event to the results page model
 * set as its binding context.
 */
using System.Threading.Tasks;
using DalleVik.Portable.PageModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExploreResultsPage : PageBase
    {
        public ExploreResultsPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            // Cast needs BindingContext to be an ExploreResultsPageModel; the model's result is
            // wrapped, not awaited, so base.OnAppearing runs without waiting for it.
            Task.FromResult(((ExploreResultsPageModel)BindingContext).OnAppearing());
            
            base.OnAppearing();
        }
    }
}
