/*
 * Code-behind for a XAML content view compiled at build time; InitializeComponent builds the XAML
 * tree first, then the drawer view model is kept in a read-only field.
 */
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CollectionSummaryView : ContentView
    {
        readonly CollectionDrawerViewModel viewModel;

        public CollectionSummaryView(CollectionDrawerViewModel viewModel)
        {
            InitializeComponent();

            this.viewModel = viewModel;
        }
    }
}
