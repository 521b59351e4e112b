/*
 * Builds a debug screen that rebuilds itself each time the page appears, replacing the page
 * content with a light-gray stack holding one connection section. Its label, button and list take
 * their values from the page's binding context through the names IsConnected, ConnectCommand and
 * Messages, so they show data only once that context is set.
 */
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    public class IviDebugPage : PageBase
    {
        private const int PagePaddingTop = 20;
        private const int CellRowHeight = 44;

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The layout is built anew on every appearance, discarding earlier controls, and its
            // height request copies the page height at that moment.
            var main = new StackLayout {
                Padding = new Thickness(0, PagePaddingTop, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = this.Height,
                BackgroundColor = ColorPalette.LightGray
            };

            main.Children.Add(this.CreateConnectionSection());

            this.Content = main;
        }

        StackLayout CreateConnectionSection()
        {
            var labelSection = new Label()
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontSize = FontHelper.Small,
                FontFamily = CustomFontFamily.Standard,
                LineBreakMode = LineBreakMode.WordWrap,
            };
            // A boolean IsConnected shows as its text form, such as "True".
            labelSection.SetBinding(Label.TextProperty, "IsConnected");

            var btnConnect = new Button(){
                FontSize = FontHelper.Small,
                FontFamily = CustomFontFamily.Standard,
                Text = "Manual Connect / Disconnect"
            };

            btnConnect.SetBinding(Button.CommandProperty, "ConnectCommand");

            var list = new ListView();
            // Without an item template, each message shows as its ToString text.
            list.SetBinding(Xamarin.Forms.ItemsView<Cell>.ItemsSourceProperty,"Messages");

            var layout = new StackLayout{
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = ColorPalette.LightGray
            };

            layout.Children.Add(labelSection);
            layout.Children.Add(btnConnect);
            layout.Children.Add(list);
            return layout;
        }
    }
}
