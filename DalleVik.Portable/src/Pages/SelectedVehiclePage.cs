/*
 * Switches the page's content between a no-vehicle layout and a with-vehicle layout, chosen by
 * whether the page model's SelectedGarageMember is null. It only does this while the model is
 * flagged visible. OnAppearing sets that flag, subscribes to the model's PropertyChanged, tags the
 * screen and builds content the first time. OnDisappearing undoes the subscription and the flag.
 * SetContentNoVehicle and SetContentWithVehicle are empty virtual hooks that do nothing unless a
 * derived page overrides them.
 */
using DalleVik.Portable.PageModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    public class SelectedVehiclePage : PageBase
    {
        private string pageLocalyticsTag;
        SelectedVehiclePageModel pageModel;
        public SelectedVehiclePage (SelectedVehiclePageModel pageModel, string pageLocalyticsTag)
        {
            this.pageLocalyticsTag = pageLocalyticsTag;
            this.pageModel = pageModel;

        }

        /// <summary>
        /// Empty here, so SetPageContent changes nothing on screen unless a subclass fills this in.
        /// </summary>
        public virtual void SetContentNoVehicle()
        {

        }

        public virtual void SetContentWithVehicle()
        {

        }

        protected void PropertyChangedEventHandler(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Other property changes on the model are ignored; only a new SelectedGarageMember
            // triggers a rebuild.
            if (e.PropertyName == nameof(SelectedVehiclePageModel.SelectedGarageMember))
            {
                SetPageContent();
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Must be set before SetPageContent below, otherwise its visibility guard returns
            // without building anything.
            pageModel.IsPageVisible = true;
            pageModel.PropertyChanged += PropertyChangedEventHandler;
            App.Localytics.TagScreen(pageLocalyticsTag);

            //Only run if there is no content yet
            if (Content == null)
            {
                SetPageContent();
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Removing the handler matched to the one added in OnAppearing stops rebuilds while
            // the page is hidden.
            pageModel.PropertyChanged -= PropertyChangedEventHandler;
            pageModel.IsPageVisible = false;
        }

        protected void SetPageContent()
        {
            if (!pageModel.IsPageVisible)
            {
                return;
            }

            if (pageModel.SelectedGarageMember == null)
            {
                SetContentNoVehicle();
            }
            else
            {
                SetContentWithVehicle();
            }

        }
    }
}
