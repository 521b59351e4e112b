/*
 * Builds the More tab's settings screen from scratch every time the page appears. It has an
 * app-settings table and an account-settings table, each under an uppercase header, and a footer
 * with build info and a contact button. Most rows are text cells whose Command is bound to a
 * MoreTabPageModel property. Which optional rows appear depends on page model flags, the app SKU
 * and the platform, read at the moment the page appears. Each table's height is set explicitly
 * from its row count. The metric-units switch is only initialized and wired once the page model's
 * OnNavigatedToStatus task finishes.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using XLabs.Enums;
using XLabs.Forms.Controls;

using DalleVik.Portable.PageModels;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Pages
{
    public class MoreTabPage : ContentPage
    {
        /// <summary>
        /// Used directly for the row-visibility flags, the navigation status task and the
        /// metric-units command. The cell bindings below resolve through the page's binding context
        /// instead.
        /// </summary>
        MoreTabPageModel pageModel;

        public MoreTabPage(MoreTabPageModel pageModel)
        {
            this.pageModel = pageModel;

            BackgroundColor = ColorPalette.LightGray;
            Title = StringResources.MoreTabTitle.SkuCasing();
        }

        /// <summary>
        /// All cells, tables and the switch are recreated on each appearance. Flag changes
        /// therefore show up the next time the tab appears, and every switch gets exactly one
        /// Toggled handler.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            var welcomeWalkthroughCommand = new ExtendedTextCell 
            { 
                Text = "Welcome Walkthrough",
                ShowDisclosure = true,   
                StyleId = "btnWelcomeWalkthrough"
            };
            welcomeWalkthroughCommand.SetBinding<MoreTabPageModel>(TextCell.CommandProperty, vm => vm.ShowWelcomeWalkthroughPage);

            var furiousCommand = new ExtendedTextCell 
            { 
                Text = "Furious Status (Test Only)",
                ShowDisclosure = true
            };
            furiousCommand.SetBinding<MoreTabPageModel>(TextCell.CommandProperty, vm => vm.ShowFuriousStatus);

            var debugCommand = new ExtendedTextCell 
            { 
                Text = "Debug",
                ShowDisclosure = true,   
                StyleId = "btnDebug"
            };
            debugCommand.SetBinding<MoreTabPageModel>(TextCell.CommandProperty, vm => vm.ShowDebugPage);

            var mapsCommand = new ExtendedTextCell 
            { 
                Text = "Offline Map Manager",
                ShowDisclosure = true, 
                StyleId = "btnOfflineMapManager"
            };
            // This row is bound to ShowStatePicker. It is added to the account section only when
            // the SKU is not GEM.
            mapsCommand.SetBinding<MoreTabPageModel>(TextCell.CommandProperty, vm => vm.ShowStatePicker);
         
            var privacyPolicyCommand = new ExtendedTextCell 
            { 
                Text = "Privacy Policy", 
                ShowDisclosure = true, 
                StyleId = "btnPrivacyPolicy"
            };
            privacyPolicyCommand.SetBinding<MoreTabPageModel>(TextCell.CommandProperty, vm => vm.ShowPrivacyPolicy);

            var linkReflashCommand = new ExtendedTextCell 
            { 
                Text = "Rensaren Link Firmware Update",
                ShowDisclosure = true,
                StyleId = "btnRensarenLinkUpdateAvailable"
            };
            linkReflashCommand.SetBinding<MoreTabPageModel>(TextCell.CommandProperty, vm => vm.ShowLinkReflashPageModal);

            var unitsSwitch = new Switch 
            { 
                HorizontalOptions = LayoutOptions.End,  
                VerticalOptions = LayoutOptions.Center,
                StyleId = "switchUnits"
            };

            var labelSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
            // Other platforms keep the Small size. On iOS, SkuData.OnSku picks between Small and
            // Medium.
            if (Device.OS == TargetPlatform.iOS)
            {
                labelSize = SkuData.OnSku<double>(
                    () => Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    () => Device.GetNamedSize(NamedSize.Medium, typeof(Label)));
            }

            // The 15-unit side padding lines the label and switch up with the headers, which are
            // also inset by 15.
            var switchLayout = new StackLayout 
            { 
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(15,0,15,0),
            };
            switchLayout.Children.Add(new Label 
            { 
                Text = "Use Metric Units",
                FontFamily = CustomFontFamily.RegularBold,
                FontSize = labelSize,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand
            });
            switchLayout.Children.Add(unitsSwitch);

            var useMetricUnitsCell = new ViewCell { View = switchLayout };

            // Runs on the UI thread after the page model finishes navigation so the switch starts
            // from the stored metric setting. IsToggled is assigned before the handler is
            // attached, so the initial value does not fire UpdateUseMetricUnitsCommand.
            pageModel.OnNavigatedToStatus.ContinueWith((_) =>
            {
                // The continuation runs whether OnNavigatedToStatus completed, faulted or was
                // canceled.
                unitsSwitch.IsToggled = ModelBase.StaticUseMetricUnits;
                unitsSwitch.Toggled += (sender, e) =>
                {
                    // The handler reads IsToggled from the switch rather than the event args, and
                    // passes that bool to UpdateUseMetricUnitsCommand.
                    var newUseMetricUnitsSetting = unitsSwitch.IsToggled;
                    pageModel.UpdateUseMetricUnitsCommand.Execute(newUseMetricUnitsSetting);
                };
            }, TaskScheduler.FromCurrentSynchronizationContext());

            var logoutCommand = new ExtendedTextCell 
            {
                Text = "Sign Out",
                ShowDisclosure = true, 
                DetailLocation = TextCellDetailLocation.Middle
            };
            logoutCommand.SetBinding<MoreTabPageModel>(TextCell.CommandProperty, vm => vm.LogoutCommand);
            // The Sign Out row shows the bound UserInfo as detail text in the middle of the cell.
            logoutCommand.SetBinding<MoreTabPageModel>(TextCell.DetailProperty, vm => vm.UserInfo);

            var termsCommand = new ExtendedTextCell 
            { 
                Text = "Terms & Conditions", 
                ShowDisclosure = true, 
                StyleId = "btnTermsAndConditions"
            }; 
            termsCommand.SetBinding<MoreTabPageModel>(TextCell.CommandProperty, vm => vm.ShowTermsAndConditions);

            var appHeader = CreateStackHeader("App Settings");

            var appSection = new TableSection();
            appSection.Add(welcomeWalkthroughCommand);

            // The Furious Status row is inserted between the walkthrough row and the metric row
            // only when the page model allows it. This gives the app section either two or three
            // rows.
            if (pageModel.ShouldShowFuriousConnect)
            {
               appSection.Add(furiousCommand);
            }

            appSection.Add(useMetricUnitsCell);

            // The switch view is really hacky, but the TableView likes to truncate text cells,
            // so we use a custom cell and then have to compensate here
            var rowHeight = Device.OnPlatform<int>(40, 41, 40);

            // The height is the row count times rowHeight. For example, three rows give 120 on iOS
            // and 123 on Android. RowHeight itself stays 40, so on Android the height request
            // leaves one extra unit per row.
            var appTableView = new TableView
            {
                BackgroundColor = ColorPalette.White,
                VerticalOptions = LayoutOptions.Start,
                Intent = TableIntent.Data,
                RowHeight = 40,
                HeightRequest = appSection.Count * rowHeight,
                Root = new TableRoot 
                { 
                    appSection 
                }
            };

            var accountHeader = CreateStackHeader("Account Settings");

            var accountSection = new TableSection();
            accountSection.Add(termsCommand);
            accountSection.Add(privacyPolicyCommand);

            // The firmware update row appears only if the link is connected when the page appears.
            // It does not update while the page stays visible.
            if (pageModel.IsLinkConnected)
            {
               accountSection.Add(linkReflashCommand);
            }

            if (AppConfig.AppSku != AppSku.GEM)
            {
                accountSection.Add(mapsCommand);
            }

            // Don't show logout for guest user.
            if (pageModel.ShouldShowLogout)
            {
                accountSection.Add(logoutCommand);
            }

            // The account section always has Terms and Privacy and can grow to five rows. With
            // every optional row shown, iOS gets 5 × 40 = 200 units.
            var accountTableView = new TableView
            {
                BackgroundColor = ColorPalette.White,
                VerticalOptions = LayoutOptions.Start,
                RowHeight = 40,
                HeightRequest = accountSection.Count * rowHeight,
                Intent = TableIntent.Data,
                Root = new TableRoot 
                { 
                    accountSection
                }
            };
        
            // EndAndExpand takes the leftover vertical space in the page's StackLayout, which
            // pushes the footer to the bottom.
            var footer = new Grid 
            { 
                HorizontalOptions = LayoutOptions.Fill, 
                VerticalOptions = LayoutOptions.EndAndExpand, 
                Padding = 15,
                ColumnSpacing = 0,
                RowSpacing = 0
            };
            // A single 40-unit row matches the button's HeightRequest.
            footer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40, GridUnitType.Absolute) });
            footer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // The star column gives the build label all width not taken by the fixed 140-unit
            // column, and that fixed width matches the button's WidthRequest.
            footer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(140, GridUnitType.Absolute) });
            // Tail truncation keeps long build and device text on one line inside the star column.
            var buildInfoLabel = new Label 
            { 
                HorizontalOptions = LayoutOptions.StartAndExpand, 
                VerticalOptions = LayoutOptions.FillAndExpand, 
                YAlign = TextAlignment.Center, 
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                FontFamily = CustomFontFamily.RegularMedium,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            buildInfoLabel.SetBinding<MoreTabPageModel>(Label.TextProperty, pm => pm.BuildAndDeviceInfo);

            var contactUsButton = new Button 
            { 
                HeightRequest = 40, 
                WidthRequest = 140, 
                Text = StringResources.ContactUsButton.SkuCasing(),
                HorizontalOptions = LayoutOptions.End,
                StyleId = "btnContactUs"
            }; 

            contactUsButton.SetBinding<MoreTabPageModel>(Button.CommandProperty, pm => pm.ShowEmailCommand);
            // The label goes in column 0 and the button in column 1, both in row 0.
            footer.Children.Add(buildInfoLabel, 0, 0);
            footer.Children.Add(contactUsButton, 1, 0);

            // The children are stacked in order: app header, app table, account header, account
            // table and footer. Zero spacing makes each header sit directly on its table.
            Content = new StackLayout 
            { 
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                Padding = 0, 
                Spacing = 0,
                Children = { 
                    appHeader,
                    appTableView, 
                    accountHeader,
                    accountTableView,
                    footer
                } 
            };
        }

        /// <summary>
        /// Returns a 30-unit-high header whose title is uppercased and aligned to the bottom. The
        /// 6-unit bottom padding keeps the text just above the table that follows it.
        /// </summary>
        StackLayout CreateStackHeader(string titleText)
        {
            var label = new Label 
            { 
                Text = titleText.ToUpper(), 
                HeightRequest = 30,
                YAlign = TextAlignment.End,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontFamily = CustomFontFamily.ItalicBlack,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center
            };

            return new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Padding = new Thickness(15, 0 , 0, 6),
                Spacing = 0,
                HeightRequest = 30,
                Children = { label }
            };
        }
    }
}
