/*
 * Builds the side drawer menu entirely in code. The result is a scrolling three-row grid: a logo
 * and the main menu buttons on top, a divider line, then a group of external product link rows.
 * Each button comes from a (text, command, StyleId) tuple whose command is read off the page
 * model. Main buttons raise CloseDrawerEvent before running their command, and a double tap on
 * either button stack raises it too. Bindings to the page model drive the notification count and
 * which of login or logout is visible. OnAppearing then fits the padding to the iOS safe-area
 * insets.
 */
using System;
using System.Collections.Generic;
using FFImageLoading.Forms;
using DalleVik.Portable.Behaviors;
using DalleVik.Portable.Controls;
using DalleVik.Portable.Converters;
using DalleVik.Portable.Effects;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Device=Xamarin.Forms.Device;
using ScrollView=Xamarin.Forms.ScrollView;
using VisualElement=Xamarin.Forms.VisualElement;

namespace DalleVik.Portable.Pages
{
    public class SideDrawerPage : ContentPage
    {
        public const int LeftPageMargin = 35;
        /// <summary>
        /// Besides the right side, this value is the iOS left padding of the main button stack and
        /// the horizontal inset of each product link row.
        /// </summary>
        public const int RightPageMargin = 25;
        /// <summary>
        /// Bottom padding of the product link group, and the base that OnAppearing adds the bottom
        /// safe-area inset to.
        /// </summary>
        public const int BottomPageMargin = 25;
        /// <summary>
        /// StyleId values set on each button so each one can be found by that id; they do not
        /// change how anything looks.
        /// </summary>
        private static readonly string StyleIdButtonFeedback = "btnFeedback";
        private static readonly string StyleIdButtonHelp = "btnHelp"; 
        private static readonly string StyleIdButtonWhatsNew = "btnWhatsNew"; 
        private static readonly string StyleIdButtonLogIn = "btnLogIn"; 
        private static readonly string StyleIdButtonLogOut = "btnLogOut";
        private static readonly string StyleIdButtonProfile = "btnAccountProfile";
        private static readonly string StyleIdButtonMapDownload = "btnMapDownload";
        private static readonly string StyleIdButtonSharedItems = "btnSharedItems";
        private static readonly string StyleIdButtonSettings = "btnSettings";
        private static readonly string StyleIdButtonNotifications = "btnNotifications";
        private static readonly string StyleIdButtonTutorial = "btnTutorial";
        private static readonly string StyleIdButtonShopping = "btnShopping";
        private static readonly string StyleIdButtonRentals = "btnRentals";
        private static readonly string StyleIdButtonSyroVioRidersGroup = "btnSyroVioRidersGroup";
        private static readonly string StyleIdButtonFinance = "btnFinance";
        private static readonly string StyleIdButtonInsurance = "btnInsurance";
        /// <summary>
        /// Shared by every double-tap recognizer that CreateUnitTestTapGestureRecognizer attaches
        /// to the two button stacks.
        /// </summary>
        private static readonly string StyleIdUnitTestDoubleTapToClose = "unitTestDoubleTapToClose";
        private static readonly string StyleIDButtonScheduleService = "btnScheduleService";
        
        /// <summary>
        /// Also the BindingContext, so the string binding paths in AddButtonsToLayout resolve
        /// against this object.
        /// </summary>
        private readonly SideDrawerPageModel pageModel;

        public SideDrawerPage(SideDrawerPageModel pageModel)
        {
            // Assigned before SetPageContent because building the button lists reads commands from
            // pageModel, and the bindings need the context in place.
            BindingContext = this.pageModel = pageModel;
            Title = StringResources.SettingsDrawerItemTitle.SkuCasing();

            SetPageContent();

            AutomationId = "SideDrawerPage";
        }

        /// <summary>
        /// Raised with null event args when a main menu button is tapped, before that button's
        /// command runs, or when either button stack is double tapped.
        /// </summary>
        public event EventHandler CloseDrawerEvent;

        public void SetPageContent()
        {
            BackgroundColor = ColorPalette.SideDrawerBackgroundColor;

            // Only the ORV SKU gets a background image; every other SKU keeps the solid background
            // color set above.
            if (AppConfig.AppSku == AppSku.ORV)
            {
                BackgroundImageSource = "SideDrawerBackgroundORV.png";
            }

            // Each helper adds to and returns the same stack, so the call order is the visual
            // order: logo first, then the menu buttons.
            var stack = CreateEmptySidebarButtonStack();
            stack = AddLogo(stack);
            stack = AddButtonsToLayout(stack);

            var bottomButtonStack = CreateEmptyStack();
            bottomButtonStack = AddGlobalProductLinkButtonsToLayout(bottomButtonStack);

            // The stack goes into row 0 because Children.Add without coordinates uses column 0,
            // row 0. The divider goes in row 1 and the product links in row 2.
            var parentGrid = CreateEmptyParentGrid();
            parentGrid.Children.Add(stack);

            //Divider between buttons and brand buttons.
            parentGrid.Children.Add(new BorderLine(true){Color = ColorPalette.SideDrawerDivider}, 0, 1);
            
            // The ContentView wrapper gives the link group its own background and padding: 10
            // above, BottomPageMargin below.
            parentGrid.Children.Add(new ContentView
            {
                Content = bottomButtonStack,
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill,
                BackgroundColor = ColorPalette.SideDrawerBackgroundColor,
                Padding = new Thickness(0, 10, 0, SideDrawerPage.BottomPageMargin)
            }, 0, 2);

            // The ScrollView lets the whole menu scroll on short screens. OnAppearing finds it
            // through the Content type check, so it must stay the page's direct Content.
            var scrollView = new ScrollView
            {
                Content = parentGrid,
                VerticalOptions = LayoutOptions.Fill,
            };

            var contentGrid = scrollView;

            Content = contentGrid;

            Behaviors.Add(new LandscapeNotchSafeAreaToPaddingEffectBehavior());
        }

        public void RefreshPageModel()
        {
            // Delegates to the page model's refresh command with a null parameter; no layout is
            // rebuilt here.
            pageModel.RefreshPageModel.Execute(null);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            var safeAreaInsets = On<iOS>().SafeAreaInsets();

            // The top inset pushes content below the status area. The negative bottom inset lets
            // the scroll view extend under the bottom safe area, and its own padding then adds the
            // space back inside the scrollable content. Example: with a bottom inset of 34, the
            // page's bottom padding is -34 and the scroll view's is 25 + 34 = 59.
            Padding = new Thickness(0, safeAreaInsets.Top, 0, -safeAreaInsets.Bottom);

            if (Content is ScrollView scrollView)
            {
                var currentPadding = scrollView.Padding;
                // Left, top and right are kept. The bottom is recomputed from BottomPageMargin
                // rather than from the current value, so repeated appearances do not stack insets.
                scrollView.Padding = new Thickness(currentPadding.Left, currentPadding.Top, currentPadding.Right,
                    BottomPageMargin + safeAreaInsets.Bottom);
            }
        }

        /// <summary>
        /// Builds one external link row: a two-column grid with the text button in the star column
        /// and an 18x18 exit icon in the auto column.
        /// </summary>
        private View CreateGlobalProductLinkButton(string buttonText, double fontSize, CommandEx command, string styleId)
        {
            //Android requires a margin around these.
            var leftMargin = Device.RuntimePlatform == Device.Android ? 0 : RightPageMargin;
            // Only one of these is non-zero. On Android the inset is button padding of 25 + 5 =
            // 30; elsewhere it is grid padding of 25.
            var leftPadding = Device.RuntimePlatform == Device.Android ? RightPageMargin + 5 : 0;
            
            // A single tap anywhere on the row, including the icon, runs the same command as the
            // button.
            var ridersGroupButtonTapGestureRecognizer = new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1,
                Command = command
            };

            var ridersGroupButtonGrid = new Grid
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Fill,
                Padding = new Thickness(leftMargin, 0, RightPageMargin, 0),
                Margin = new Thickness(),
                ColumnSpacing = 10,
                RowSpacing = 0,
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition{Width = GridLength.Star},
                    new ColumnDefinition{Width = GridLength.Auto}
                },
                GestureRecognizers = { ridersGroupButtonTapGestureRecognizer }
            };

            var button = new Button
            {
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Command = command,
                FontSize = fontSize,
                TextTransform = TextTransform.None,
                FontFamily = CustomFontFamily.None,
                FontAttributes = FontAttributes.None,
                Text = buttonText,
                TextColor = ColorPalette.SideDrawerButton,
                StyleId = styleId,
                Padding = new Thickness(leftPadding, 0, 0, 0)
            };

            button.Effects.Add(new NoCapsButtonTextEffect());
            // -1 clears the height request so the button sizes itself to its text.
            button.HeightRequest = -1;

            ridersGroupButtonGrid.Children.Add(button);
            // The icon is placed in column 1, row 0; the button added above without coordinates
            // sits in column 0.
            ridersGroupButtonGrid.Children.Add(new ContentView
            {
                WidthRequest = 18,
                HeightRequest = 18,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                Content = new ColorableImage
                {
                    ColorableImageSource = new ColorableImageSource("IconExitApp.png"),
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    TintColor = ColorPalette.SideDrawerExternalLink
                }
            }, 1, 0);

            return ridersGroupButtonGrid;
        }

        private StackLayout AddButtonsToLayout(StackLayout stack)
        {
            foreach (var buttonInfo in CreateButtonList())
            {
                // Special buttons are found by comparing the displayed text to the resource
                // strings. Lowercasing both sides makes the title-cased list text match the raw
                // resource.
                var isLogin =  buttonInfo.Item1.ToLower() == StringResources.SideDrawerPageListItemLogIn.ToLower();
                var isLogout = buttonInfo.Item1.ToLower() == StringResources.SideDrawerPageListItemLogOut.ToLower();
                var isNotifications = buttonInfo.Item1.ToLower() == StringResources.SideDrawerPageListItemNotifications.ToLower();
                
                // Wraps the tuple's command so the drawer close is requested first. A null command
                // only closes the drawer, because of the null-conditional call.
                var executeDelegate = new CommandEx(() =>
                {
                    CloseDrawerEvent?.Invoke(this, null);
                    buttonInfo.Item2?.Execute(null);
                }, nameof(AddButtonsToLayout), "/Users/runner/work/1/s/Portable/Pages/Settings/SideDrawerPage.cs", 231);
                
                var button = new SideDrawerButton
                {
                    Text = buttonInfo.Item1,
                    Command = executeDelegate,
                    StyleId = buttonInfo.Item3,
                    FontSize = FontHelper.SideDrawerBrandButtonText
                };
                
                // Every main button binds its counter animation to the page model's IsPresented
                // flag.
                button.SetBinding(SideDrawerButton.PlayCounterAnimationProperty, nameof(pageModel.IsPresented));

                if (isNotifications)
                {
                    // Nested path, so the badge follows NewNotificationCount on the page model's
                    // NotificationService.
                    button.SetBinding(SideDrawerButton.NumNotificationsProperty,
                        $"{nameof(pageModel.NotificationService)}.{nameof(pageModel.NotificationService.NewNotificationCount)}");
                }
                else if (isLogin)
                {
                    // The reverse converter shows login only while IsUserAuthenticated is false.
                    // Logout binds to the same flag directly, so exactly one of the two is
                    // visible.
                    button.SetBinding(VisualElement.IsVisibleProperty, $"{nameof(pageModel.AuthenticationService)}.{nameof(pageModel.AuthenticationService.IsUserAuthenticated)}",
                        converter: new ReverseBooleanConverter());
                }
                else if (isLogout)
                {
                    button.SetBinding(VisualElement.IsVisibleProperty, $"{nameof(pageModel.AuthenticationService)}.{nameof(pageModel.AuthenticationService.IsUserAuthenticated)}");
                }

                stack.Children.Add(button);
            }

            return stack;
        }

        private StackLayout AddGlobalProductLinkButtonsToLayout(StackLayout stack)
        {
            var buttonList = CreateGlobalProductLinkButtonList();
            var fontSize = GetGlobalProductLinkFontSize();

            foreach (var bitem in buttonList)
            {
                // Uses the same text comparison to pick out the riders group link.
                var isIndianRidersClub = bitem.Item1.ToLower() == StringResources.SideDrawerPageListItemSyroVioRidersGroup.ToLower();
                
                var button = CreateGlobalProductLinkButton(bitem.Item1, fontSize, bitem.Item2, bitem.Item3);

                // The riders group row is kept only for the IND SKU; every other link is always
                // added. The row is built before this check even when it is then discarded.
                if (!isIndianRidersClub || AppConfig.AppSku == AppSku.IND) 
                {
                    stack.Children.Add(button);
                }
            }

            return stack;
        }

        private StackLayout AddLogo(StackLayout stack)
        {
            // The negative horizontal margins cancel the stack's padding, so the logo spans the
            // stack's full width. On iOS the stack's left padding is 25, giving a left margin of
            // -25.
            var logo = new Image
            {
                Source = "RideCommandLogo.png",
                Margin = new Thickness(0.0 - stack.Padding.Left, 35, 0.0 - stack.Padding.Right, 20),
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            
            stack.Children.Add(logo);

            return stack;
        }

        private List<(string, CommandEx, string)> CreateButtonList()
        {
            var buttonList = new List<(string, CommandEx, string)>();

            // Add order is display order. Titles are title-cased resource strings, which the
            // comparisons in AddButtonsToLayout rely on.
            buttonList.Add(CreateTuple(StringResources.SideDrawerPageListItemNotifications.ToTitleCase(), pageModel.ShowNotificationsCommand, StyleIdButtonNotifications));
            buttonList.Add(CreateTuple(StringResources.SideDrawerPageListItemProfile.ToTitleCase(), pageModel.ShowAccountProfileCommand, StyleIdButtonProfile));
            buttonList.Add(CreateTuple(StringResources.OfflineMapsText.ToTitleCase(), pageModel.ShowMapDownloadCommand, StyleIdButtonMapDownload));
            buttonList.Add(CreateTuple(StringResources.SideDrawerPageListItemSharedItems.ToTitleCase(), pageModel.ShowSharedItemsCommand, StyleIdButtonSharedItems));

            // The tutorial entry appears only when the SKU is not SLG and ShowWalkthrough is true
            // at the time the content is built.
            if (AppConfig.AppSku != AppSku.SLG && this.pageModel.ShowWalkthrough)
            {
                buttonList.Add(CreateTuple(StringResources.TutorialWelcomeIntro.ToTitleCase(), pageModel.ShowTutorialCommand, StyleIdButtonTutorial));
            }

            buttonList.Add(CreateTuple(StringResources.SideDrawerPageListItemFeedback.ToTitleCase(), pageModel.ShowFeedbackCommand, StyleIdButtonFeedback));
            buttonList.Add(CreateTuple(StringResources.SideDrawerPageListItemSettings.ToTitleCase(), pageModel.ShowSettingsCommand, StyleIdButtonSettings));

            // Login and logout are both always created; their IsVisible bindings decide which one
            // shows.
            buttonList.Add(CreateTuple(StringResources.SideDrawerPageListItemLogIn.ToTitleCase(), pageModel.LoginCommand, StyleIdButtonLogIn));
            buttonList.Add(CreateTuple(StringResources.SideDrawerPageListItemLogOut.ToTitleCase(), pageModel.LogoutCommand, StyleIdButtonLogOut));
            
            return buttonList;
        }

        private List<(string, CommandEx, string)> CreateGlobalProductLinkButtonList()
        {
            var buttonList = new List<(string, CommandEx, string)>
            {
                // Eight link entries in display order; the riders group entry is filtered by SKU
                // later, in AddGlobalProductLinkButtonsToLayout.
                CreateTuple(StringResources.SideDrawerPageListItemScheduleService.ToTitleCase(), pageModel.ScheduleServiceCommand, StyleIDButtonScheduleService),
                CreateTuple(StringResources.SideDrawerPageListItemHelp.ToTitleCase(), pageModel.ShowHelpCommand, StyleIdButtonHelp),
                CreateTuple(StringResources.SideDrawerPageListItemWhatsNew.ToTitleCase(), pageModel.ShowWhatsNewCommand, StyleIdButtonWhatsNew),
                CreateTuple(StringResources.SideDrawerPageListItemShopping.ToTitleCase(), pageModel.ShowShoppingCommand, StyleIdButtonShopping),
                CreateTuple(StringResources.SideDrawerPageListItemRentals.ToTitleCase(), pageModel.ShowRentalsCommand, StyleIdButtonRentals),
                CreateTuple(StringResources.SideDrawerPageListItemSyroVioRidersGroup.ToTitleCase(), pageModel.ShowSyroVioRidersGroupCommand, StyleIdButtonSyroVioRidersGroup),
                CreateTuple(StringResources.SideDrawerPageListItemFinance.ToTitleCase(), pageModel.ShowFinanceCommand, StyleIdButtonFinance),
                CreateTuple(StringResources.SideDrawerPageListItemInsurance.ToTitleCase(), pageModel.ShowInsuranceCommand, StyleIdButtonInsurance),
            };

            return buttonList;
        }

        private Grid CreateEmptyParentGrid()
        {
            // Two auto-height rows for the menu stack and the divider, then a star row that takes
            // the remaining height for the link group.
            var grid = new Grid
            {
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill,
                RowSpacing = 0,
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition{Height = GridLength.Star}
                }
            };

            return grid;
        }

        private StackLayout CreateEmptySidebarButtonStack()
        {
            // On iOS this value of 25 goes into the left slot of the stack's padding; on other
            // platforms it is 0. The bottom padding is a fixed 20.
            var topMargin = Device.RuntimePlatform == Device.iOS ? RightPageMargin : 0;

            var stack = new StackLayout
            {
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Fill,
                Spacing = 20,
                Padding = new Thickness(topMargin, 0, 0, 20),
                GestureRecognizers = { CreateUnitTestTapGestureRecognizer() }
            };

            return stack;
        }

        private StackLayout CreateEmptyStack()
        {
            // Zero spacing, unlike the 20 between main buttons, so the link rows sit flush and
            // rely on their own layout for spacing.
            var stack = new StackLayout
            {
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Fill,
                Spacing = 0,
                GestureRecognizers = { CreateUnitTestTapGestureRecognizer() }
            };

            return stack;
        }

        private TapGestureRecognizer CreateUnitTestTapGestureRecognizer()
        {
            // Each call returns a new recognizer, so each stack gets its own instance. Two taps
            // are required, and the Tapped handler requests the drawer close.
            var tapGestureRecognizer = new TapGestureRecognizer
            {
                StyleId = StyleIdUnitTestDoubleTapToClose,
                NumberOfTapsRequired = 2
            };

            tapGestureRecognizer.Tapped += (sender, e) => CloseDrawerEvent?.Invoke(this, null);

            return tapGestureRecognizer;
        }

        /// <summary>
        /// Packs a button's display text, command and StyleId in the order the build loops read
        /// them as Item1, Item2 and Item3.
        /// </summary>
        private (string, CommandEx, string) CreateTuple(string buttonText, CommandEx command, string styleId)
        {
            return (buttonText, command, styleId);
        }

        /// <summary>
        /// Every product link row shares this one size, taken from
        /// FontHelper.SideDrawerGlobalButtonText.
        /// </summary>
        private double GetGlobalProductLinkFontSize()
        {
            return FontHelper.SideDrawerGlobalButtonText;
        }
    }
}
