/*
 * Shows the selected vehicle's notifications, building all content in code. One override covers
 * the no-vehicle case with an add-vehicle prompt. The other shows either an empty-state icon with
 * text or a list of notification cells. Both read the page model stored by the constructor.
 */
using DalleVik.Portable.Controls;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    public class VehicleNotificationListPage : SelectedVehiclePage
    {
        /// <summary>
        /// Used as the list's top and bottom margin and as the empty-state margin on all sides.
        /// </summary>
        public const int PagePadding = 15;

        /// <summary>
        /// Kept so the content builders can read VehicleNotifications and AddVehicleCommand after
        /// construction.
        /// </summary>
        private readonly VehicleNotificationListPageModel pageModel;

        public VehicleNotificationListPage(VehicleNotificationListPageModel pageModel) : base(pageModel, "VehicleNotificationList")
        {
            this.pageModel = pageModel;

            BackgroundColor = ColorPalette.LightGray;

            Title = StringResources.VehicleNotificationListPageTitle.SkuCasing();
        }

        public override void SetContentNoVehicle()
        {
            Content = CreateNoVehiclePageContent();
        }

        public override void SetContentWithVehicle()
        {
            // Null and an empty collection both lead to the empty-state stack. The choice is made
            // only when this runs, so a collection that empties later shows as a bare list until
            // this is called again.
            if (pageModel.VehicleNotifications == null || pageModel.VehicleNotifications.Count == 0)
                Content = CreateEmptyStack();
            else
                Content = CreateContent();
        }

        private ListView CreateContent()
        {
            // Uneven rows let each notification cell take its own height.
            var listView = new ListView
            {
                HasUnevenRows = true,
                BackgroundColor = ColorPalette.LightGray,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                SeparatorVisibility = SeparatorVisibility.None,
                Margin = new Thickness(0, PagePadding),
                BindingContext = pageModel,
                ItemTemplate = new DataTemplate(() => new VehicleNotificationCell()),
            };

            // Binds by property name against the BindingContext set above, rather than assigning
            // the collection once.
            listView.SetBinding(ListView.ItemsSourceProperty, nameof(pageModel.VehicleNotifications));

            // Clearing the selection straight away makes rows non-selectable. The null check skips
            // the second ItemSelected that the clearing itself raises.
            listView.ItemSelected += (sender, e) => {
                if (e.SelectedItem != null)
                    ((ListView)sender).SelectedItem = null;
            };

            return listView;
        }

        private StackLayout CreateEmptyStack() => new IconLabelStack
        {
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Start,
            IsVisible = true,
            Margin = PagePadding,
            DescriptionLabel =
            {
                Text = StringResources.VehicleNoVehicleNotifications
            },
            Icon = {
                ColorableImageSource = new ColorableImageSource("DalleVik.Portable.Resources.MaintenanceRecordIconOther.png"),
                TintColor = ColorPalette.IconGray,

            }
        };

        private Grid CreateNoVehiclePageContent()
        {
            // The 30* and 70* rows split the leftover height around the Auto row, so the prompt
            // sits above centre, with 30% of the spare space over it.
            Grid grid = new Grid {
                BackgroundColor = ColorPalette.LightGray,
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)}
                },
                RowDefinitions =
                {
                    new RowDefinition {Height = new GridLength(30, GridUnitType.Star)},
                    new RowDefinition {Height = new GridLength(0, GridUnitType.Auto)},
                    new RowDefinition {Height = new GridLength(70, GridUnitType.Star)}
                }
            };

            var stack = new DalleVik.Portable.Controls.LabelPlusButtonStack();

            // The wording depends on the app SKU. Literal backslash-n pairs in the resource text
            // become real line breaks.
            stack.DescriptionLabel.Text = AppConfig.AppSku == AppSku.IND ? StringResources.VehicleEmptyGarageViewServiceNotificationText.Replace("\\n", "\n") : StringResources.VehicleEmptyGarageViewServiceNotificationTextSLG.Replace("\\n", "\n");
            stack.PlusButton.Command = pageModel.AddVehicleCommand;

            // Column 0, row 1 is the Auto-height middle row.
            grid.Children.Add(stack, 0, 1);

            return grid;
        }
    }
}
