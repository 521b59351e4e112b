/*
 * Builds a service alert page entirely in code and sets it as Content once, in the constructor.
 * The result is a ListView whose header is the alert card, whose rows are DealerCell items and
 * whose footer is a record-complete button. Every value comes from bindings by property name
 * against a BindingContext that is not set here, so those names must match the view model exactly.
 * IsServiceBulletin switches between two states. When true, the card shows a calendar row and a
 * bottom border. When false, that row is hidden and the footer button shows.
 */
using DalleVik.Portable.Controls;
using DalleVik.Portable.Controls.Buttons;
using DalleVik.Portable.Converters;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Services;
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    public class ServiceAlertPage : PageBase
    {
        readonly DeviceInformationServiceBase display;
        readonly IFeatureService featureService;
        readonly IMessagingService messagingService;
        readonly ILocationService locationService;
        public ServiceAlertPage(DeviceInformationServiceBase display, IFeatureService featureService, IMessagingService messagingService, ILocationService locationServiceBase)
        {
            this.display = display;
            this.featureService = featureService;
            this.messagingService = messagingService;
            this.locationService = locationServiceBase;

            // Bound rather than assigned, so the title follows whichever view model becomes the
            // BindingContext later.
            this.SetBinding(Page.TitleProperty, "Title");

            Content = CreateContent();
        }

        ListView CreateContent()
        {
            // HasUnevenRows lets each DealerCell size to its own content instead of a fixed row
            // height.
            var listview = new ListView
            {
                Header = CreateHeader(),
                Footer = CreateFooter(),
                BackgroundColor = ColorPalette.LightGray,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None,
                ItemTemplate = new DataTemplate(() =>
                {
                    return new DealerCell(false);
                })
            };

            // Rows come from the view model's PreferredDealerViewModels collection; the header and
            // footer are not part of it.
            listview.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "PreferredDealerViewModels");
            // Clearing the selection at once leaves no highlighted row, so tapping the same dealer
            // again raises ItemSelected again.
            listview.ItemSelected += (sender, e) => {
                ((ListView)sender).SelectedItem = null;
            };

            return listview;
        }

        Button CreateFooter()
        {
            var btn = new ButtonPrimary
            {
                Text = StringResources.ServiceAlertsRecordComplete,
                Margin = new Thickness(10),
            };
            btn.SetBinding(Button.CommandProperty, "AddMaintenanceRecordCommand");
            // ReverseBooleanConverter inverts the flag. With IsServiceBulletin true the button is
            // hidden; with false it is shown.
            btn.SetBinding(VisualElement.IsVisibleProperty, "IsServiceBulletin", converter: new ReverseBooleanConverter());
            return btn;
        }

        StackLayout CreateHeader()
        {
            var stack = new StackLayout()
            {
                Spacing = 0,
                BackgroundColor = ColorPalette.LightGray,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            // The 10-unit top margin leaves a strip of the light gray background above the white
            // card.
            var borderLineTop = new BorderLine() { Margin = new Thickness(0, 10, 0, 0) };
            var item = CreateServiceAlertCell();

            stack.Children.Add(borderLineTop);
            stack.Children.Add(item);

            return stack;

        }
        Grid CreateServiceAlertCell()
        {
            // Two Auto rows and three columns. A 35-wide column holds the icons, the star column
            // holds text, and a 50-wide right column stays empty. On a 375-wide list the star
            // column gets 375 - 35 - 50 = 290.
            var grid = new Grid()
            {
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                },
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = 35 },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = 50 },
                },
                RowSpacing = 0,
                ColumnSpacing = 0,
                BackgroundColor = ColorPalette.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            var titleLabel = new Label
            {
                Margin = new Thickness(0),
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start,
                FontSize = 16,
                FontAttributes = FontAttributes.Bold,
            };
            titleLabel.SetBinding(Label.TextProperty, "ServiceAlertTitle");
            titleLabel.SetBinding(Label.TextColorProperty, "ServiceAlertTitleColor");

            var postedDateLabel = new Label
            {
                Margin = new Thickness(0),
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start,
                FontSize = 16,
                TextColor = ColorPalette.TextGray,
            };
            postedDateLabel.SetBinding(Label.TextProperty, "ServiceAlertPostedDate");
            // Visibility is driven by the same property as the text, converted by
            // StringHasValueConverter, so the line depends on what ServiceAlertPostedDate holds.
            postedDateLabel.SetBinding(VisualElement.IsVisibleProperty, "ServiceAlertPostedDate", converter: new StringHasValueConverter());

            var descriptionLabel = new ExtendedLabel
            {
                Margin = new Thickness(0, 7, 0, 0),
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start,
                FontSize = 16,
                LineBreakMode = LineBreakMode.WordWrap,
            };

            descriptionLabel.SetBinding(Label.TextProperty, "ServiceAlertDescription");
            descriptionLabel.SetBinding(VisualElement.IsVisibleProperty, "ServiceAlertDescription", converter: new StringHasValueConverter());

            var iconImage = new ColorableImage
            {
                Margin = new Thickness(0, 15, 6, 0),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                WidthRequest = 20,
                HeightRequest = 26,
                TranslationY = -2,
            };
            // The icon source arrives as a string and is turned into an image source by the
            // converter; its tint is bound separately.
            iconImage.SetBinding(ColorableImage.ColorableImageSourceProperty, "ServiceAlertIconString", converter: new StringToColorableImageSourceConverter());
            iconImage.SetBinding(ColorableImage.TintColorProperty, "ServiceAlertIconColor");

            var bullitenPostedLabel = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                TextColor = ColorPalette.TextGray,
                FontSize = 16,
                Text = StringResources.ServiceAlertsCoverage
            };
            // This binding also targets Text, so it replaces the ServiceAlertsCoverage string set
            // above when it supplies a value.
            bullitenPostedLabel.SetBinding(Label.TextProperty, "ServiceBulletionExipration");
            bullitenPostedLabel.SetBinding(VisualElement.IsVisibleProperty, "IsServiceBulletin");

            // Fixed calendar image and tint; its 15-unit top and bottom margins give the bulletin
            // row its height when visible.
            var icondate = new ColorableImage
            {
                HeightRequest = 16,
                WidthRequest = 16,
                Margin = new Thickness(0, 15, 6, 15),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                ColorableImageSource = new Portable.Models.ColorableImageSource("IconCalendar.png"),
                TintColor = ColorPalette.TextGray
            };
            icondate.SetBinding(VisualElement.IsVisibleProperty, "IsServiceBulletin");

            var bodyStackLayout = new StackLayout()
            {
                Spacing = 0,
                Padding = 0,
                Margin = new Thickness(0, 15, 0, 15)
            };

            bodyStackLayout.Children.Add(titleLabel);
            bodyStackLayout.Children.Add(postedDateLabel);
            bodyStackLayout.Children.Add(descriptionLabel);

            var topLine = MakeBorder();
            var bottomLine = MakeBorder();

            // Only the bottom border depends on the bulletin flag; the top border is always shown.
            bottomLine.SetBinding(VisualElement.IsVisibleProperty, "IsServiceBulletin");

            // The body's vertical margins size row 0. Row 1 holds the calendar icon, coverage
            // label and bottom border. All three are hidden when IsServiceBulletin is false, so
            // that Auto row collapses.
            grid.Children.Add(iconImage, 0, 0);
            grid.Children.Add(bodyStackLayout, 1, 0);
            // Added after the cell content and spanning all three columns; its End alignment puts
            // the line at the bottom edge of row 0.
            grid.Children.Add(topLine, 0, 0);
            Grid.SetColumnSpan(topLine, 3);
            grid.Children.Add(icondate, 0, 1);
            grid.Children.Add(bullitenPostedLabel, 1, 1);
            grid.Children.Add(bottomLine, 0, 1);
            Grid.SetColumnSpan(bottomLine, 3);

            return grid;

        }

        /// <summary>
        /// Returns a new BorderLine each call, because one element instance can sit in only one
        /// parent, and both borders need their own.
        /// </summary>
        BorderLine MakeBorder() => new BorderLine
        {
            VerticalOptions = LayoutOptions.End,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            Margin = new Thickness(0),
        };

    }
}
