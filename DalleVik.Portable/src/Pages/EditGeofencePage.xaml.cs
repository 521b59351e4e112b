/*
 * Hosts a map-entity editor for an area: the constructor binds the page model, sets the title, and
 * makes an EditMapEntityView, built from the same model and keyboard service, the page's content.
 */
using DalleVik.Portable.Controls;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    public partial class EditGeofencePage
    {
        private readonly EditMapEntityView editView;

        public EditGeofencePage(EditGeofencePageModel pageModel,
                                IKeyboardService keyboardService)
        {
            InitializeComponent();

            BindingContext = pageModel;

            Title = StringResources.EditArea.SkuCasing();

            editView = new EditMapEntityView(pageModel, keyboardService);

            // Because this is assigned after InitializeComponent, the view replaces any content
            // set in markup.
            Content = editView;
        }

        #region Overriden Methods

        protected override void OnAppearing()
        {
            // The view receives the appearing and disappearing hooks before the base page handlers
            // run.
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
