/*
 * Builds the settings screen as one vertical stack of hand-made rows inside a light gray page. The
 * constructor stores the page model and display service, adds a back toolbar item bound to the
 * model's DoneCommand, then calls CreateSettingsTable to build the content. CreateSettingsTable
 * builds each row with the Create helpers and hands them to BindRow, which appends the row and an
 * indented divider and can bind both to one visibility property. Each row binds by property-name
 * path, so switches, taps, labels and visibility all depend on names the inherited binding context
 * must supply.
 */
using DalleVik.Portable.Controls;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Services;
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    public class SettingsPage : PageBase
    {
        /// <summary>
        /// Shared height request, in layout units, for the label, label-label and units rows and
        /// for each switch control.
        /// </summary>
        public const int CellRowHeight = 30;

        private readonly DeviceInformationServiceBase display;
        private SettingsPageModel settingsPageModel;

        /// <summary>
        /// The display service must be assigned before CreateSettingsTable runs, because the units
        /// row reads its scaled width while the table is built.
        /// </summary>
        public SettingsPage(SettingsPageModel pageModel, DeviceInformationServiceBase display)
        {
            settingsPageModel = pageModel;

            BackgroundColor = ColorPalette.LightGray;

            Title = StringExtensions.SkuCasing(StringResources.SettingsPageTitle);
            this.display = display;

            var doneButton = new BackToolbarItem();
            // The toolbar item gets the page model as its own binding context explicitly, so
            // DoneCommand resolves against the model.
            doneButton.BindingContext = pageModel;
            doneButton.SetBinding(MenuItem.CommandProperty, "DoneCommand");
            ToolbarItems.Add(doneButton);

            Content = CreateSettingsTable();
            App.Localytics.TagScreen("Settings");
        }

        /// <summary>
        /// Appends the row and, by default, a divider inset 15 from the left. When a property path
        /// is given, the row and its divider share that visibility binding, so a hidden row leaves
        /// no stray line. With the default path, nothing is bound and both stay visible.
        /// </summary>
        void BindRow(StackLayout table, View row, string bindingProperty = "", bool includeDivider = true)
        {
            var borderLine = new BorderLine
            {
                Margin = new Thickness(15, 0, 0, 0),
            };

            if (bindingProperty != string.Empty)
            {
                row.SetBinding(IsVisibleProperty, bindingProperty);
                borderLine.SetBinding(IsVisibleProperty, bindingProperty);
            }

            table.Children.Add(row);
            if (includeDivider)
            {
                table.Children.Add(borderLine);
            }
        }

        /// <summary>
        /// Takes the view out of the LabelIconCell and returns only that, with a tap gesture bound
        /// to the named command path and the shared row height.
        /// </summary>
        View CreateLabelIconCell(string title, string styleId, string commandString)
        {
            var cell = new LabelIconCell(true)
            {
                Title = title,
                StyleId = styleId,
            };
            var tgr = new TapGestureRecognizer();
            tgr.SetBinding(TapGestureRecognizer.CommandProperty, commandString);
            cell.View.GestureRecognizers.Add(tgr);
            cell.View.HeightRequest = CellRowHeight;
            return cell.View;
        }

        /// <summary>
        /// Builds a row with the title on the left, a gray detail label bound to
        /// rightDetailsBindingString and a chevron on the right; a tap anywhere on the row runs the
        /// bound command. The styleId here becomes the layout's AutomationId, not a StyleId.
        /// </summary>
        View CreateLabelLabelCell(string title, string rightDetailsBindingString, string styleId, string commandString)
        {
            var label = new Label()
            {
                Text = title,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                FontSize = FontHelper.DeviceWidthMedium,
                Margin = new Thickness(15, 0),
            };
            var rightLabel = new Label()
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                FontSize = FontHelper.DeviceWidthMedium,
                TextColor = Color.FromHex("#808080"),
            };
            rightLabel.SetBinding(Label.TextProperty, rightDetailsBindingString);
            var disclosure = new ChevronImage(LayoutOptions.End)
            {
                Margin = new Thickness(15, 0),
            };
            var stackLayout = new StackLayout()
            {
                AutomationId = styleId,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = CellRowHeight,
                Children =
                {
                    label,
                    rightLabel,
                    disclosure,
                },
            };
            var tgr = new TapGestureRecognizer();
            tgr.SetBinding(TapGestureRecognizer.CommandProperty, commandString);
            stackLayout.GestureRecognizers.Add(tgr);
            return stackLayout;
        }

        View CreateSwitchCell(string title, string styleId, string isToggledPropertyName)
        {
            var switchControl = new SkuSwitch()
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                StyleId = styleId,
                HeightRequest = CellRowHeight,
                Margin = new Thickness(15, 0)
            };
            // TwoWay so flipping the switch writes back to the bound property, not only reflects
            // it.
            switchControl.SetBinding(SkuSwitch.IsToggledProperty, isToggledPropertyName, BindingMode.TwoWay);

            var label = new Label()
            {
                Text = title,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                FontSize = FontHelper.DeviceWidthMedium,
                Margin = new Thickness(15, 0),
            };

            // The height request sits on the switch, not on this row layout.
            var stackLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    label,
                    switchControl
                }
            };

            return stackLayout;
        }

        /// <summary>
        /// Row order below is the on-screen order. The language row skips its inset divider and a
        /// full-width BorderLine follows it instead, setting off the debug, IVI, GPS filtering and
        /// resync rows. Those four, plus the conditions row, bind visibility to model flags; units,
        /// keep-awake, about and language are always shown.
        /// </summary>
        StackLayout CreateSettingsTable()
        {
            var settingRows = new StackLayout
            {
                BackgroundColor = ColorPalette.White,
                VerticalOptions = LayoutOptions.Start,
            };

            var unitsControl = CreateUnitsOfMeasureSegmentControl();
            var conditionsSwitch = CreateSwitchCell(StringResources.SettingsPageConditions, "switchConditionRating", "ShowAutoRidingConditionsPopup");
            var autoOffSwitch = CreateSwitchCell(StringResources.SettingsPageKeepAwake, "switchScreenLock","IsScreenLockOn");
            var aboutCell = CreateLabelIconCell(StringResources.AboutPageTitle, "btnAbout", "ShowAbout");
            var selectLanguageLabelLabelCell = CreateLabelLabelCell(StringResources.SettingsPageSelectLanguage, "SelectedSecondaryAppLanguage", "btnSelectLanguage", "ShowSelectLanguagePage");
            var debugLabelIconCell = CreateLabelIconCell("Debug", "btnDebug", "ShowDebugPage");
            var iviLabelIconCell = CreateLabelIconCell("IVI Bluetooth", "btnIviBluetooth", "ShowIviDebugPage");
            var autoPauseSwitch = CreateSwitchCell(StringResources.EnableImprovedGpsFilteringLabel, "switchImprovedGpsFiltering", "IsAutoPauseOn");
            var forceResyncCell = CreateLabelIconCell("Force Full Account Sync", "btnForceResync", "ForceResynchronization");

            BindRow(settingRows, unitsControl);
            BindRow(settingRows, conditionsSwitch, "IsSNOEnabled");
            BindRow(settingRows, autoOffSwitch);
            BindRow(settingRows, aboutCell);
            BindRow(settingRows, selectLanguageLabelLabelCell, string.Empty, false);
            settingRows.Children.Add(new BorderLine());
            // Debug and IVI rows share the ShouldShowDebugCell flag, so they show and hide
            // together.
            BindRow(settingRows, debugLabelIconCell, "ShouldShowDebugCell");
            BindRow(settingRows, iviLabelIconCell, "ShouldShowDebugCell");
            BindRow(settingRows, autoPauseSwitch, "ShouldShowAutoPauseCell");
            BindRow(settingRows, forceResyncCell, "ShouldShowForceResyncCell");

            return settingRows;
        }

        StackLayout CreateUnitsOfMeasureSegmentControl()
        {
            // Sizes the segment control from 80% of the scaled screen width, rounded down: a
            // scaled width of 414 gives 331.2, floored to 331, and the result is passed to the
            // SegmentControl constructor.
            var counter =
                (int)System.Math.Floor(display.ScaledWidth()*
                                        0.8);

            var unitsSegmentControl = new SegmentControl(false, 26, false, true, counter, true)
            {
                SegmentsList = new System.Collections.Generic.List<string>
                {
                    StringResources.MetricUnitsLabel.SkuCasing(),
                    StringResources.StandardUnitsLabel.SkuCasing()
                },
                FontSize = FontHelper.DeviceWidthSmall,
                TintColor = ColorPalette.PrimaryAppColor,
                Margin = new Thickness(0,0,15,0),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
            };
            unitsSegmentControl.SetBinding(SegmentControl.SelectedSegmentProperty, "CurrentUnitType");
            var unitsLabel = new Label
            {
                Text = StringResources.Units,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(15, 0),
                FontSize = FontHelper.DeviceWidthMedium,
            };

            // Top margin of 10 separates this first row from the top edge of the table.
            var stackLayout = new StackLayout()
            {
                Margin = new Thickness(0, 10, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal,
                HeightRequest = CellRowHeight,
                Children =
                                {
                                    unitsLabel,
                                    unitsSegmentControl,
                                },
            };
            return stackLayout;
        }
    }
}
