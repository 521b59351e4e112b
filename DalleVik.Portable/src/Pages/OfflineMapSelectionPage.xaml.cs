/*
 * Wraps a page model in a page, giving it the page's size and forwarding back-button presses to
 * it.
 */
using DalleVik.Portable.PageModels;
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    public partial class OfflineMapSelectionPage : PageBase
    {
        OfflineMapSelectionPageModel viewModel;

        public OfflineMapSelectionPage(OfflineMapSelectionPageModel pageModel)
        {
            InitializeComponent();

            // These are read once at construction, so later size changes do not reach the model.
            pageModel.PageBounds = Bounds;
            pageModel.PageHeight = Height;
            pageModel.PageWidth = Width;

            BindingContext = viewModel = pageModel;
            // Overrides the inherited page context so the map binds to its own sub-model.
            mapBox.BindingContext = viewModel.MapViewModel;
        }

        protected override bool OnBackButtonPressed()
        {
            // The command runs first; the base result still decides whether the back press is
            // consumed.
            viewModel.BackButtonPressedCommand.Execute(null);

            return base.OnBackButtonPressed();
        }
    }
}
