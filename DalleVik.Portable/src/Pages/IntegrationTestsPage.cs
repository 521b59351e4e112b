/*
 * Builds a page with one TestView per view model from the injected page model, stacked in a
 * vertical scroll view below an empty label; the layout is rebuilt and replaced each time the page
 * appears.
 */
using DalleVik.Portable.Pages;
using Xamarin.Forms;
using DalleVik.Portable.PageModels;

namespace DalleVik.Portable.Pages
{
    public class IntegrationTestsPage : ContentPage
    {
        private IntegrationTestsPageModel pageModel;

        public IntegrationTestsPage(IntegrationTestsPageModel pageModel)
        {
            this.pageModel = pageModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            Title = "AlbeTia Bluetooth Link Tests";

            var resultLabel = new Label()
            {
            };

            #region Tests
            var testStack = new StackLayout { Spacing = 0, VerticalOptions = LayoutOptions.FillAndExpand };
            // TestViews follow the enumeration order of TestViewModels; an empty collection leaves
            // the scroll area empty.
            foreach (var vm in pageModel.TestViewModels)
            {
                testStack.Children.Add(new TestView(vm));
            }
            #endregion

            var mainLayout = new StackLayout { Spacing = 0, VerticalOptions = LayoutOptions.FillAndExpand };
            mainLayout.Children.Add(resultLabel);
            // Only the test stack scrolls, so the label stays at the top.
            mainLayout.Children.Add(new ScrollView
            {
                Orientation = ScrollOrientation.Vertical,
                Content = testStack
            });

            Content = mainLayout;
        }

    }
}
