/*
 * Page for editing an entry in ride planning, titled with the stop title. It is built like the
 * other edit pages, but it uses the transparent variant of the map-entity editor. That editor
 * receives the page model and the keyboard service and becomes the page content.
 */
using DalleVik.Portable.Controls;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    public partial class EditRidePlanningPage
    {
        private readonly EditMapEntityTransparentView editView;

        public EditRidePlanningPage(EditRidePlanningPageModel pageModel,
                                    IKeyboardService keyboardService)
        {
            InitializeComponent();

            BindingContext = pageModel;

            Title = StringResources.LabelStopTitle.SkuCasing();

            // The editor receives the page model itself, so the page and the view share one model
            // instance.
            editView = new EditMapEntityTransparentView(pageModel, keyboardService);

            Content = editView;
        }

        #region Overriden Methods

        protected override void OnAppearing()
        {
            // Lifecycle events go to the editor first and then to the base page.
            editView.HandleAppearing();

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            editView.HandleDisappearing();

            base.OnDisappearing();
        }

        #endregion
    }
}
