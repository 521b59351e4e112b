/*
 * Builds the guest-mode hero panel in code. The background image, two foreground images, the
 * description label with login button, and an alert banner are all stacked in one grid cell. The
 * image source, label text and button command come from the BindingContext through the
 * "ImagePath", "Description" and "LoginCommand" bindings. The constructor settles the font size
 * before building the grid, because label creation reads that field.
 */
using FFImageLoading.Forms;
using DalleVik.Portable.Behaviors;
using DalleVik.Portable.Controls.Buttons;
using DalleVik.Portable.Controls.Notifications;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Services;
using System;
using Xamarin.Forms;

namespace DalleVik.Portable.Controls
{
    public class GuestModeHeroView : ContentView
    {
        /// <summary>
        /// The same margin is used at the sides of the label and button, below the button, and
        /// added to the button height to give the label's bottom offset.
        /// </summary>
        private const int PagePadding = 15;

        private DeviceInformationServiceBase display;
        
        private double fontSize;
        
        private Button loginButton;

        private Label loginLabel;

        public GuestModeHeroView(DeviceInformationServiceBase display)
        {
            this.display = display;
            this.fontSize = FontHelper.Medium;
            // Screens whose smaller side is 320 or less get text 2 points smaller than the medium
            // size. A value of 320 shrinks the text and 321 does not.
            if (this.display.SmallerDimension() <= 320)
            {
                this.fontSize -= 2;
            }

            // This must come after fontSize is set, since CreateLabel reads it while the grid is
            // built.
            this.Content = this.CreateGrid();
        }

        public bool IsOrv => AppConfig.AppSku == AppSku.ORV;

        public bool IsSno => AppConfig.AppSku == AppSku.SNO;

        public Button LoginButton
        {
            get
            {
                return this.loginButton;
            }

            set
            {
                // Assigning the same instance again returns early and raises no PropertyChanged.
                if (object.Equals(this.loginButton, value))
                {
                    return;
                }

                this.loginButton = value;
                this.OnPropertyChanged(nameof(this.LoginButton));
            }
        }

        public Label LoginLabel
        {
            get
            {
                return this.loginLabel;
            }

            set
            {
                if (object.Equals(this.loginLabel, value))
                {
                    return;
                }

                this.loginLabel = value;
                this.OnPropertyChanged(nameof(this.LoginLabel));
            }
        }

        private Label CreateLabel(double loginLabelHeight, double buttonHeightAndPadding)
        {
            var label = new Label
            {
                FontFamily = CustomFontFamily.Standard,
                FontSize = this.fontSize,
                HeightRequest = loginLabelHeight,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(PagePadding, 0, PagePadding, buttonHeightAndPadding),
                VerticalOptions = LayoutOptions.End
            };

            // The ORV SKU pins text to the top of the label's fixed height, and other SKUs center
            // it vertically.
            if (AppConfig.AppSku == AppSku.ORV)
            {
                label.VerticalTextAlignment = TextAlignment.Start;
            }
            else
            {
                label.VerticalTextAlignment = TextAlignment.Center;
            }

            return label;
        }

        private Grid CreateGrid()
        {
            // This fixed height feeds both the label height and the label's bottom margin below.
            var buttonHeight = 44d;

            var grid = new Grid();

            var backgroundImage = new CachedImage
            {
                Aspect = Aspect.AspectFill,
                FadeAnimationEnabled = false,
            };

            backgroundImage.SetBinding(CachedImage.SourceProperty, "ImagePath");
            // The automation id follows the same path as the image source.
            backgroundImage.SetBinding(Element.AutomationIdProperty, "ImagePath");

            // Both foreground images get identical dimensions and share the grid's only cell.
            var foregroundImagePortrait = new ForegroundImage(this.display.SmallerDimension(), this.display.LargerDimension());
            var foregroundImageLandscape = new ForegroundImage(this.display.SmallerDimension(), this.display.LargerDimension());

            // The label fills the portrait foreground height minus the button and one padding. For
            // a HeightRequest of 300, that gives 300 - (44 + 15) = 241.
            var loginLabelHeight = foregroundImagePortrait.HeightRequest - (buttonHeight + PagePadding);

            var buttonHeightAndPadding = buttonHeight + PagePadding;

            // The 59-unit bottom margin lifts the label above the 44-high button and its 15-unit
            // bottom margin, so both can share one cell without overlapping.
            this.LoginLabel = this.CreateLabel(loginLabelHeight, buttonHeightAndPadding);

            this.LoginLabel.SetBinding(Label.TextProperty, "Description");

            this.LoginButton = new ButtonSecondary
            {
                Text = StringResources.LogInOrRegisterWWButton.ToTitleCase(),
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(PagePadding, 0, PagePadding, PagePadding),
                AutomationId = "btnLogInOrRegisterToContinue",
                ImageSource = "IconExitApp.png"
            };

            this.LoginButton.Behaviors.Add(new LandscapeRemoveMarginOnNotchSideEffectBehavior());

            this.LoginButton.SetBinding(Button.CommandProperty, "LoginCommand");

            var buttonLayout = new Grid
            {
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // Label and button sit in the same cell, both end-aligned. Only the label's bottom
            // margin keeps them apart.
            buttonLayout.Children.Add(this.LoginLabel, 0, 0);
            buttonLayout.Children.Add(this.LoginButton, 0, 0);

            buttonLayout.Behaviors.Add(new LandscapeNotchSafeAreaToPaddingEffectBehavior());

            grid.Children.Add(backgroundImage, 0, 0);
            grid.Children.Add(foregroundImagePortrait, 0, 0);
            grid.Children.Add(foregroundImageLandscape, 0, 0);
            grid.Children.Add(buttonLayout, 0, 0);
            // The banner is added last, so it draws above every other layer, aligned to the top.
            grid.Children.Add(this.AddDataSignalBar(), 0, 0);

            return grid;
        }

        private ActiveAlertBannerView AddDataSignalBar()
        {
            var bar = AppIoC.Resolve<ActiveAlertBannerView>();
            bar.HorizontalOptions = LayoutOptions.FillAndExpand;
            bar.VerticalOptions = LayoutOptions.Start;
            return bar;
        }
    }
}
