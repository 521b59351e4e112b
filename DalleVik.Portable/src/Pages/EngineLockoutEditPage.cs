/*
 * Builds a page that lists engine lockout times from the page model, framed by border lines, with
 * a description label below. Choosing a row passes the selected item to the model's timeout
 * command, and the back button runs the model's cancel command. The list's name-based binding
 * resolves against the BindingContext the page passes down, which this class does not set.
 */
using Xamarin.Forms;
using DalleVik.Portable.Controls;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;

namespace DalleVik.Portable.Pages
{
    public class EngineLockoutEditPage : PageBase
    {
        public EngineLockoutEditPage(EngineLockoutEditPageModel pageModel)
        {
            Title = StringResources.YouthTabEngineLockoutPageTitle;
            BackgroundColor = ColorPalette.LightGray;

            // The argument is true only when running on iOS and false on every other platform.
            var backButton = new BackToolbarItem(Device.RuntimePlatform == Device.iOS);
            backButton.SetBinding(MenuItem.CommandProperty, nameof(pageModel.CancelCommand));

            ToolbarItems.Add(backButton);

            var listView = CreateListView();
            // Selection stays set after the command runs, so tapping the same row twice does not
            // fire this handler a second time.
            listView.ItemSelected += (sender, e) =>
            {
                pageModel.SelectTimeoutCommand.Execute(listView.SelectedItem);
            };
            var label = CreateLabel(StringResources.YouthTabEngineLockoutDescriptionText);
            // Zero spacing keeps both border lines flush against the list. The lower line is
            // shifted up one unit so that it overlaps the list's bottom edge instead of sitting
            // below it.
            var listContainer = new StackLayout
            {
                Padding = new Thickness(0, 30, 0, 0),
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Children =
                {
                    new BorderLine(),
                    listView,
                    new BorderLine { TranslationY = -1 },
                    label
                }
            };
            
            Content = listContainer;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            App.Localytics.TagScreen("Youth Engine Lockout Edit Page");
        }

        private ListView CreateListView()
        {
            // The fixed 52-unit rows apply to every item because uneven row heights are not
            // enabled.
            var listView = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                BackgroundColor = ColorPalette.White,
                ItemTemplate = new DataTemplate(typeof(EngineLockoutTimeCell)),
                RowHeight = 52,
                Margin = 0,
                VerticalOptions = LayoutOptions.Start
            };

            listView.SetBinding(ItemsView.ItemsSourceProperty, nameof(EngineLockoutEditPageModel.LockoutTimes));

            return listView;
        }

        private Label CreateLabel(string text)
        {
            // Thickness(20, 10) gives 20 units on the left and right and 10 on the top and bottom,
            // setting the text off the screen edges and the list above it.
            return new Label
            {
                Text = text,
                FontSize = FontHelper.Medium,
                Margin = new Thickness(20, 10),
                TextColor = ColorPalette.Black
            };
        }
    }
}
