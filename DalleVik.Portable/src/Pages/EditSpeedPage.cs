/*
 * Builds a page in code that lists speed choices from the page model. Picking a row hands the
 * selected item to the model's select-speed command, and the back toolbar button runs its cancel
 * command. The name-based bindings resolve against the page's BindingContext, which this
 * constructor does not set.
 */
using Xamarin.Forms;
using DalleVik.Portable.Controls;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;

namespace DalleVik.Portable.Pages
{
    public class EditSpeedPage : PageBase
    {
        public EditSpeedPage(EditSpeedPageModel pageModel)
        {
            Title = StringResources.EditSpeedPageTitle;
            BackgroundColor = ColorPalette.LightGray;

            var backButton = new BackToolbarItem();
            backButton.SetBinding(MenuItem.CommandProperty, nameof(pageModel.CancelCommand));

            ToolbarItems.Add(backButton);

            var listview = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                BackgroundColor = ColorPalette.White,
                ItemTemplate = new DataTemplate(typeof(SpeedLimitCell)),
                RowHeight = 44
            };

            listview.SetBinding(ItemsView.ItemsSourceProperty, nameof(pageModel.Speeds));
            // The selection is never cleared here, so tapping the already selected row does not
            // raise ItemSelected again. If the selection is cleared elsewhere, the command
            // receives null.
            listview.ItemSelected += (sender, e) =>
            {
                pageModel.SelectSpeedCommand.Execute(listview.SelectedItem);
            };

            Content = listview;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Runs on every appearance, not just the first, so returning to this page tags the
            // screen again.
            App.Localytics.TagScreen("Youth Edit Speed Page");
        }
    }
}
