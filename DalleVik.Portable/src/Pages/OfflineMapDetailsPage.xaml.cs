/*
 * Builds the offline map details page from a supplied page model, binding its back and delete menu
 * items to that model's commands.
 */
using DalleVik.Portable.PageModels;
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    public partial class OfflineMapDetailsPage : PageBase
    {
        private OfflineMapDetailsPageModel viewModel;
        
        public OfflineMapDetailsPage(OfflineMapDetailsPageModel pageModel)
        {
            InitializeComponent();

            BindingContext = viewModel = pageModel;
            // The paths are resolved by name at runtime, so renaming the model's commands breaks
            // these bindings without a compile error.
            backButton.SetBinding(MenuItem.CommandProperty, "BackCommand");
            deleteButton.SetBinding(MenuItem.CommandProperty, "DeleteCommand");

            Title = StringResources.OfflineMapText.SkuCasing();
        }
    }
}
