/*
 * Builds a two-row drawer: a border line in row 0, and below it a grid of icon buttons placed side
 * by side in equal-width columns. The add-waypoint button is always added. The feedback and
 * riding-conditions buttons depend on view model flags, so the row holds one to three buttons. The
 * button grid's spacing and padding follow IsLandscape. Its BindingContext is set directly to the
 * view model, so each button's command binding resolves there. The drawer reports a fixed
 * DrawerHeight of 105.
 */
using System.Collections.Generic;
using DalleVik.Portable.Controls.Buttons;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Services;
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    public class WaypointRideFeedbackBottomDrawerView : BottomDrawerView
    {
        /// <summary>
        /// Holds the next free column in ContentGrid. AddButton advances it, and every button goes
        /// in row 0.
        /// </summary>
        private int column = 0;
        /// <summary>
        /// The outer grid row that holds ContentGrid, below the border line in row 0.
        /// </summary>
        private int contentRow = 1;

        private WaypointRideFeedbackBottomDrawerViewModel viewModel;

        /// <summary>
        /// Collects the added buttons so their heights can be made equal after all of them are
        /// added.
        /// </summary>
        private List<Button> buttons = new List<Button>();

        public WaypointRideFeedbackBottomDrawerView(WaypointRideFeedbackBottomDrawerViewModel viewModel, DeviceInformationServiceBase deviceService) : base(deviceService)
        {
            this.viewModel = viewModel;
            ConfigureLayout();
        }

        Grid contentGrid;
        protected Grid ContentGrid
        {
            get => contentGrid;
            private set
            {
                if (Equals(contentGrid, value))
                    return;
                contentGrid = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Each call appends a star-width column and places the button in it, so n buttons each get
        /// 1/n of the width. ContentGrid must exist before the first call.
        /// </summary>
        private void AddButton(string text, string icon, string buttonStyleId, string bindingProperty)
        {
            var btn = new TopImageButtonSecondary
            {
                Text = text,
                ImageSource = icon,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                StyleId = buttonStyleId,
            };

            // The path resolves against the view model, which the button inherits from
            // ContentGrid's BindingContext.
            btn.SetBinding(Button.CommandProperty, bindingProperty);

            ContentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            ContentGrid.Children.Add(btn, column++, 0);

            buttons.Add(btn);
        }

        private void ConfigureLayout()
        {
            // Both rows size to their content: row 0 holds the border line and row 1 holds the
            // button grid.
            RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition() { Height = GridLength.Auto },
                new RowDefinition() { Height = GridLength.Auto },
            };

            Padding = 0;
            RowSpacing = 0;
            ColumnSpacing = 0;
            Margin = 0;

            ContentGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection(),
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition() { Height = GridLength.Auto },
                },
                BackgroundColor = ColorPalette.LightGray,
                RowSpacing = 0
            };

            ContentGrid.BindingContext = viewModel;
            // Landscape uses 5 for column spacing and padding, and portrait uses 10.
            ContentGrid.SetBinding(Grid.ColumnSpacingProperty, nameof(viewModel.IsLandscape), converter: new SourceToTargetTypeConverter<bool, int>(isLandscape => isLandscape ? 5 : 10));
            ContentGrid.SetBinding(PaddingProperty, nameof(viewModel.IsLandscape), converter: new SourceToTargetTypeConverter<bool, int>(isLandscape => isLandscape ? 5 : 10));

            AddButton(StringResources.AddWaypointText, "IconAddWaypoint.png", "btnWaypointAtMyLocation", nameof(viewModel.AddWaypointCommand));

            if (viewModel.ShowFeedbackButton)
            {
                AddButton(StringResources.ReportMapFeedbackText, "IconHazard.png", "btnReportMapFeedback", nameof(viewModel.ReportMapFeedbackCommand));
            }

            if (viewModel.ShowReportRidingConditionsButton)
            {
                AddButton(StringResources.ReportConditionsText, "IconMapMenuConditions.png", "btnReportRidingConditions", nameof(viewModel.ReportRidingConditionsCommand));
            }

            //ensure equal heights for buttons that could wrap to two lines
            if (buttons.Count > 2)
            {
                foreach(var btn in buttons)
                {
                    btn.HeightRequest = 105;
                }
            }
            
            // Goes in column 0, the single star column set up by the base constructor.
            Children.Add(new BorderLine(), 0, 0);
            Children.Add(ContentGrid, 0, contentRow);

            // The height is fixed at 105 whatever the number of buttons or the landscape setting.
            DrawerHeight = 105;
        }
    }
}
