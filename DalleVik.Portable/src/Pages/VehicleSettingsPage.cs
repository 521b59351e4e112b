/*
 * Builds a vehicle settings screen entirely in code from the VehicleSettingsPageModel passed to
 * the constructor. The constructor picks a title from the area feature flag, builds the content,
 * then adds a back toolbar item wired to DoneCommand. The content is a CustomListView: its header
 * stacks a sync status bar, a vehicle status panel and a column of settings rows (passcode, engine
 * start lock, helmet, speed), and its items are geofence entries. Many rows show or hide as other
 * rows' switches change, because they bind visibility to the same model property that a switch
 * toggles. All bindings use string property paths, so model property names must match exactly.
 */
using System;
using DalleVik.Portable.Controls;
using DalleVik.Portable.Converters;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    public class VehicleSettingsPage : PageBase
    {
        /// <summary>
        /// Red shared by the "Required" label text and the frame that surrounds the create-passcode
        /// row, so both read as one warning band.
        /// </summary>
        static readonly Color requiredColor = Color.FromRgb(218, 55, 50);

        /// <summary>
        /// Kept so rows can take it as an explicit BindingContext and so the builders can read
        /// feature flags and IsStartLockoutEnabled while the layout is built.
        /// </summary>
        readonly VehicleSettingsPageModel pageModel;

        public VehicleSettingsPage(VehicleSettingsPageModel pageModel)
        {
            AutomationId = "VehicleSettingsPage";
            this.pageModel = pageModel;
            
            // The title is chosen once here; a later change to the feature flag does not update
            // it.
            this.Title = this.pageModel.FeatureService.IsAreaFeatureEnabled()
                ? StringResources.VehicleSettingsPageTitleAreas
                : StringResources.VehicleSettingsPageTitleYouth;
            
            // Must run after pageModel is assigned above, since every builder it calls reads
            // pageModel.
            Content = CreatePageContent();

            var backButton = new BackToolbarItem();
            // The button gets the model as its own BindingContext, so DoneCommand resolves against
            // the model whatever context the page itself has.
            backButton.BindingContext = pageModel;
            backButton.SetBinding(MenuItem.CommandProperty, "DoneCommand");
            ToolbarItems.Add(backButton);
        }

        CustomListView CreatePageContent()
        {
            // The factory creates a new cell for each item, and the bindings set on the template
            // are applied to every cell with the item as its source.
            var template = new DataTemplate(() =>
            {
                return new LabelLabelDislosureIndicatorCell();
            });
            // The disclosure arrow and the disclosure text use opposite values: for the
            // add-geofence entry (AddGeofenceOption true) the arrow is hidden and the text shows;
            // for a real geofence the arrow shows and the text is hidden.
            template.SetBinding(LabelLabelDislosureIndicatorCell.DisclosureImageIsVisibleProperty, "AddGeofenceOption", converter: new ReverseBooleanConverter());
            
            // Both labels bind the same Self path and differ only by converter, which turns it
            // into the left name and the right detail text.
            template.SetBinding(LabelLabelDislosureIndicatorCell.LeftLabelTextProperty, "Self", converter: new VehicleSettingsAreaNameConverter());
            template.SetBinding(LabelLabelDislosureIndicatorCell.RightLabelTextProperty, "Self", converter: new VehicleSettingsAreaCellDetailsConverter());
            template.SetBinding(LabelLabelDislosureIndicatorCell.DisclosureTextIsVisibleProperty, "AddGeofenceOption");
           
            // All settings sit in the list header, so the whole page scrolls as one list with the
            // geofence items below them.
            var listView = new CustomListView
            {
                BackgroundColor = ColorPalette.LightGray, 
                Header = new StackLayout()
                {
                    Children =
                    {
                        CreateSyncStatusBarView(),
                        CreateVehicleStatusPanel(),
                        CreateVehicleSettingsStack(),
                    },
                    BackgroundColor = ColorPalette.LightGray
                },
                Footer = new StackLayout(),
                ItemTemplate = template,
                HasUnevenRows = true
            };
           
            // No BindingContext is set on the list here, so these paths resolve against whatever
            // context the list inherits.
            listView.SetBinding(CustomListView.ItemsSourceProperty, "GeofenceDisplayList");
            listView.SetBinding(CustomListView.ItemClickCommandProperty, "GeofenceOptionsCommand");
            
            return listView;
        }

        View CreateVehicleStatusPanel()
        {
            var panel = new VehicleCarouselItemYouth
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BindingContext = pageModel
            };
            // Whenever the model reports CurrentVehicle changed, the panel is handed the model
            // again as its context; the handler captures panel and stays attached to the model.
            pageModel.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "CurrentVehicle")
                {
                    panel.BindingContext = pageModel;
                }
            };
            
            return panel;
        }

        SyncStatusBarView CreateSyncStatusBarView()
        {
            var syncStatusBarView = new SyncStatusBarView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start
            };
            // Shows the syncing state while the model's IsPushingToVehicle is true, resolved
            // through the inherited context.
            syncStatusBarView.SetBinding(SyncStatusBarView.IsSyncingToVehicleProperty, "IsPushingToVehicle");
            return syncStatusBarView;
        }

        HeaderLabel PasscodeHeader()
        {
            // Margin is 15 left and right and 5 below, so the header sits slightly apart from the
            // border line under it.
            var header = CreateHeader(StringResources.YouthPagePasscodeHeader.ToUpper());
            header.Margin = new Thickness(15, 0, 15, 5);
            return header;
        }

        /// <summary>
        /// Area feature off gives the geofence header; on gives the speed-limits header. This
        /// header is the last child of the settings stack, directly above the geofence list items.
        /// </summary>
        string GeofenceAreaHeader()
        {
            if (!pageModel.FeatureService.IsAreaFeatureEnabled())
            {
                return StringResources.VehicleSettingsGeofenceHeader.ToUpper();
            }
            else
            {
                return StringResources.VehicleSettingsSpeedLimitsHeader.ToUpper();
            }
        }

        StackLayout CreateVehicleSettingsStack()
        {
            // Children appear in this order top to bottom; Spacing 0 makes border lines and rows
            // touch.
            var stackLayout = new StackLayout
            {
                Spacing = 0,
                Children =
                {
                    PasscodeHeader(),
                    new BorderLine(),
                    CreateEditPasscodeRow(isPasscodeSet: false, isLastRow: !pageModel.IsStartLockoutEnabled),
                    CreateEditPasscodeRow(isPasscodeSet: true, isLastRow: !pageModel.IsStartLockoutEnabled),
                    CreateEngineStartRow(),
                    CreateRestartLockDelayRow(),
                    CreateHeader(StringResources.YouthPageHelmetHeader.ToUpper(), "IsVehicleHelmetAware"),
                    CreateBorderLine("IsVehicleHelmetAware"),
                    CreateHelmetDetectionRow(),
                    CreateHelmetBehaviorRow(),
                    CreateHeader(StringResources.YouthPageSpeedHeader.ToUpper(), String.Empty),
                    new BorderLine(),
                    CreateSpeedLimitActiveRow(),
                    CreateMaxSpeedRow(),
                    CreateHeader(GeofenceAreaHeader(), String.Empty),
                    new BorderLine()
                }
            };

            return stackLayout;
        }

        View CreateEditPasscodeRow(bool isPasscodeSet, bool isLastRow)
        {
            // With isPasscodeSet false this builds the framed "Required" row, shown only while
            // DisplayEditPasscode is false.
            if (!isPasscodeSet)
            {
                var editPasscodeRequired = new ListRowExtraContentView()
                {
                    StyleId = "CreateOrChangePasscodeCell",
                    BindingContext = pageModel,
                    IsLastRow = isLastRow
                };
                editPasscodeRequired.SetBinding(ListRowViewBase.CommandProperty, "EditPasscodeCommand");
                // The title still follows IsPasscodeSet: true gives the change-passcode label,
                // false the create-passcode label.
                editPasscodeRequired.TitleLabel.SetBinding(Label.TextProperty, "IsPasscodeSet", converter: new SourceToTargetTypeConverter<bool, string>((isSet) =>
                {
                    return isSet ? StringResources.YouthPageChangePasscodeLabel : StringResources.YouthPageCreatePasscodeLabel;
                }));
                editPasscodeRequired.SetBinding(ListRowViewBase.IsEnabledProperty, "IsReadyToSync");
                editPasscodeRequired.ExtraContentLabel.Text = StringResources.YouthPageRequiredLabel;
                // The divider is hidden, and the frame's 4-unit top and bottom padding in the
                // required color draws a red band above and below the row.
                editPasscodeRequired.Divider.IsVisible = false;
                editPasscodeRequired.ExtraContentLabel.TextColor = requiredColor;
                var editPasscodeRequiredBoxView = new Frame()
                {
                    CornerRadius = 0,
                    BackgroundColor = requiredColor, 
                    HasShadow = false,
                    Padding = new Thickness(0,4,0,4),
                    Margin = new Thickness(0,0,0,0),
                    Content = editPasscodeRequired,
                    BindingContext = pageModel
                };
                editPasscodeRequiredBoxView.SetBinding(VisualElement.IsVisibleProperty, "DisplayEditPasscode", converter: new ReverseBooleanConverter());
                // Both the frame and the inner row bind IsEnabled to IsReadyToSync, so the row
                // cannot be used until the model is ready to sync.
                editPasscodeRequiredBoxView.SetBinding(VisualElement.IsEnabledProperty, "IsReadyToSync");
                return editPasscodeRequiredBoxView;
            }
            else
            {
                // Plain change-passcode row with a fixed title, shown only while
                // DisplayEditPasscode is true.
                var cell = new ListRowView()
                {
                    StyleId = "CreateOrChangePasscodeCell",
                    BindingContext = pageModel,
                    IsLastRow = isLastRow
                };
                cell.SetBinding(ListRowViewBase.CommandProperty, "EditPasscodeCommand");
                cell.SetBinding(ListRowViewBase.IsEnabledProperty, "IsReadyToSync");
                cell.SetBinding(VisualElement.IsVisibleProperty, "DisplayEditPasscode");
                cell.TitleLabel.Text = StringResources.YouthPageChangePasscodeLabel;
                return cell;
            }
        }

        View CreateEngineStartRow()
        {
            var cell = new ListRowSwitchView(StringResources.VehicleSettingsRequirePIN)
            {
                StyleId = "EngineStartCell"
            };
            
            // IsPincodeRequired drives both the switch and, inverted, IsLastRow. Example: switched
            // on, this row stops being last and the restart-lock slider below, bound visible to
            // the same property, becomes the last row.
            cell.SetBinding(VisualElement.IsVisibleProperty, "DisplayStartLockoutRow");
            cell.SetBinding(ListRowSwitchView.IsToggledProperty, "IsPincodeRequired");
            cell.SetBinding(ListRowViewBase.IsLastRowProperty, "IsPincodeRequired", converter: new ReverseBooleanConverter());
            
            return cell;
        }

        View CreateRestartLockDelayRow()
        {
            var sliderRow = new SliderRow(StringResources.SettingsVehicleRestartLockText, StringResources.UnitsMinutes)
            {
                IsDetailVisible = true,
                MaxValueText = StringResources.SettingsVehicleRestartLockMaxValueText,
                MinValueText = StringResources.SettingsVehicleRestartLockMinValueText,
                DetailText = StringResources.SettingsVehicleRestartLockDetailText,
                IsLastRow = true,
                StyleId = "RestartLockDelayCell"
            };
            
            // The slider value is two-way, so the model reads the value the user dragged to.
            sliderRow.SetBinding(SliderRow.DragCompletedCommandProperty, "RestartLockCommand", mode: BindingMode.TwoWay);
            sliderRow.SetBinding(SliderRow.SliderValueProperty, "RestartLockValue", mode: BindingMode.TwoWay);
            // Only the maximum is bound; the minimum stays at the slider row's own value.
            sliderRow.SetBinding(SliderRow.MaxValueProperty, "RestartLockMaxValue");
            sliderRow.SetBinding(VisualElement.IsVisibleProperty, "IsPincodeRequired");
            return sliderRow;
        }

        View CreateSpeedLimitActiveRow()
        {
            var cell = new ListRowSwitchView(StringResources.YouthPageToggleMaxSpeedCell)
            {
                StyleId = "SpeedActive"
            };
            cell.SetBinding(ListRowSwitchView.IsToggledProperty, "IsMaxSpeedSet");
            // Same pattern as the engine start row: switching max speed on un-marks this row as
            // last and reveals the max-speed slider beneath it.
            cell.SetBinding(ListRowViewBase.IsLastRowProperty, "IsMaxSpeedSet", converter: new ReverseBooleanConverter());
            return cell;
        }

        View CreateHelmetDetectionRow()
        {
            var cell = new ListRowSwitchView(StringResources.YouthPageHelmetRequiredText)
            {
                StyleId = "HelmetDetection"
            };
            // Shown only for helmet-aware vehicles, matching the helmet header and border line
            // above it.
            cell.SetBinding(VisualElement.IsVisibleProperty, "IsVehicleHelmetAware");
            cell.SetBinding(ListRowSwitchView.IsToggledProperty, "IsHelmetRequired");
            return cell;
        }

        View CreateHelmetBehaviorRow()
        {
            var cell = new ListRowView(StringResources.HelmetBehavior)
            {
                IsLastRow = true,
                StyleId = "HelmetNotDetectedBehavior"
            };
            cell.SetBinding(ListRowViewBase.CommandProperty, "SetHelmetBehaviorCommand");
            // The behavior row appears only once helmet detection is switched on, and its details
            // show the model's current behavior text.
            cell.SetBinding(VisualElement.IsVisibleProperty, "IsHelmetRequired");
            cell.SetBinding(ListRowView.DetailsTextProperty, "HelmetDetectionBehaviorText");
            
            return cell;
        }

        View CreateMaxSpeedRow()
        {
            // The unit is read from the static User.StaticUseMetricUnits while the page is built:
            // true gives km/h, false gives mph. A later change to it does not relabel the row.
            var sliderRow = new SliderRow(StringResources.YouthPageEditMaxSpeedCell,
                User.StaticUseMetricUnits ? StringResources.UnitsKilometerPerHourAbbreviation : StringResources.MilesPerHourAbbreviationString)
            {
                IsDetailVisible = true,
                DetailText = StringResources.SettingsVehicleMaxSpeedDetailText,
                IsLastRow = true,
                StyleId = "MaxSpeed"
            };
            sliderRow.SetBinding(VisualElement.IsVisibleProperty, "IsMaxSpeedSet");
            sliderRow.SetBinding(SliderRow.DragCompletedCommandProperty, "MaxSpeedCommand", mode: BindingMode.TwoWay);
            sliderRow.SetBinding(SliderRow.MaxValueProperty, "MaxSpeedMaxValue");
            // Bounds and their labels come from the model, so it can supply limits that match the
            // unit shown.
            sliderRow.SetBinding(SliderRow.MinValueProperty, "MaxSpeedMinValue");
            sliderRow.SetBinding(SliderRow.MaxValueTextProperty, "MaxSpeedMaxText");
            sliderRow.SetBinding(SliderRow.MinValueTextProperty, "MaxSpeedMinText");
            sliderRow.SetBinding(SliderRow.SliderValueProperty, "MaxSpeedValue", mode: BindingMode.TwoWay);
            return sliderRow;
        }

        HeaderLabel CreateHeader(string text, string isVisibleBindingProperty = "")
        {
            // Black, bold, small text used for every section header on this page.
            var header = new HeaderLabel(true, null);
            header.Text = text;
            header.TextColor = ColorPalette.Black;
            header.FontSize = FontHelper.Small;
            header.FontAttributes = FontAttributes.Bold;

            header.FontSize = FontHelper.Small;

            // The empty default means "no binding"; any other string is used as the property path
            // for IsVisible.
            if (isVisibleBindingProperty != String.Empty)
            {
                header.SetBinding(VisualElement.IsVisibleProperty, isVisibleBindingProperty);
            }
           
            return header;
        }

        BorderLine CreateBorderLine(string isVisibleBindingPropertyName)
        {
            var borderLine = new BorderLine();
            // The line shows only while the named property is true; under the helmet header it
            // hides together with that header.
            borderLine.SetBinding(VisualElement.IsVisibleProperty, isVisibleBindingPropertyName);
            return borderLine;
        }
    }
}
