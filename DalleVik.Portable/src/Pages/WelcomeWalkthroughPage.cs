/*
 * Builds a full-screen welcome walkthrough: a single-cell grid holding a swipeable gallery of four
 * slides, each made by CreateStackLayout from a message, a text color and an image name. When the
 * app SKU is GEM, the first three messages, the text color and the second slide's image change.
 * Each slide reads the authentication state and screen size while the constructor runs, so
 * signed-in users get Done buttons and everyone else gets log-in and skip buttons. Button commands
 * bind by property name, so they resolve against the page's binding context, which must expose the
 * WelcomeWalkthroughPageModel commands.
 */
using Acr.XamForms.Mobile;
using Xamarin.Forms;
using XLabs.Platform.Device;
using DalleVik.Portable.Models;
using System.Collections.Generic;
using DalleVik.Portable.PageModels;

namespace DalleVik.Portable.Pages
{
    public class WelcomeWalkthroughPage : ContentPageBase
    {
        /// <summary>
        /// Both dependencies are read by CreateStackLayout, which the constructor calls for every
        /// slide.
        /// </summary>
        AuthenticationStateMachine authenticationStateMachine;
        IDisplay display;

        public WelcomeWalkthroughPage(AuthenticationStateMachine authenticationStateMachine, IDisplay display)
        {
            // These assignments must stay ahead of the slide lists, or CreateStackLayout would
            // dereference null fields.
            this.authenticationStateMachine = authenticationStateMachine;
            this.display = display;

            // One star row and one star column, so the gallery placed in cell 0,0 fills the whole
            // page.
            var grid = new Grid
            {
                Padding = 0,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                RowSpacing = 0,
                ColumnSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height =  new GridLength(1, GridUnitType.Star) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width =  new GridLength(1, GridUnitType.Star) }
                },
            };

            BackgroundPlates = DalleVik.Portable.Background.GetBackgroundPlates(false);

            // Defaults for the non-GEM build; the sign-up message at the end is never overridden,
            // so both SKUs share it.
            var textColor = ColorPalette.Black;
            var messageMap = "View interactive trail maps.";
            var messageRide = "Record rides, waypoints and view planned rides.";
            var messageMaintenance = "Track maintenance records, view warranty information, and access trouble code details.";
            var messageSignUpSignIn = "Register or login to connect to your vehicle, view real-time gauges, store maintenance records and more.";

            // GEM replaces only the first three messages and switches the text to white.
            if (AppConfig.AppSku == DalleVik.Portable.AppSku.GEM)
            {
                messageMap = "Find GEM-friendly roads highlighted in blue.";
                messageRide = "Get detailed battery information.";
                messageMaintenance = "Stay on top of vehicle maintenance.";
                textColor = ColorPalette.White;
            }

            List<ContentView> images;
            string mapImage = "WalkthroughMap.png";
            string ridesImage = "WalkthroughRides.png";
            string maintenanceImage = "WalkthroughMaintenance.png";
            string batteryImage = "WalkthroughBattery.png";

            // Ride-build slides: map, rides, maintenance, then a final slide with an empty image
            // name, which CreateStackLayout treats as the sign-in slide.
            var listOfContentForRide = new List<ContentView>
            {
                new ContentView
                {
                    Content = CreateStackLayout(messageMap, textColor, mapImage)
                },

                new ContentView
                {
                    Content = CreateStackLayout(messageRide, textColor, ridesImage)
                },

                new ContentView
                {
                    Content = CreateStackLayout(messageMaintenance, textColor, maintenanceImage)
                },

                new ContentView
                {
                    Content = CreateStackLayout(messageSignUpSignIn, textColor, string.Empty)
                }
            };
            images = listOfContentForRide;

            // The GEM list differs only in its second slide, which shows the battery image instead
            // of the rides image; the ride list built above is then replaced.
            if (AppConfig.AppSku == DalleVik.Portable.AppSku.GEM)
            {
                var listOfContentForGEM = new List<ContentView>
                {
                    new ContentView
                    {
                        Content = CreateStackLayout(messageMap, textColor, mapImage)
                    },

                    new ContentView
                    {
                        Content = CreateStackLayout(messageRide, textColor, batteryImage)
                    },

                    new ContentView
                    {
                        Content = CreateStackLayout(messageMaintenance, textColor, maintenanceImage)
                    },

                    new ContentView
                    {
                        Content = CreateStackLayout(messageSignUpSignIn, textColor, string.Empty)
                    }
                };
                images = listOfContentForGEM;
            }

            // Items are sized to the screen width in dips, with page dots and no arrows, starting
            // on the first slide.
            var galleryView = new GalleryView(display.DipWidth(), showPageIndicatorDots: true, showArrows: false)
            {
                CurrentItem = 0,
                ItemSource = images
            };

            grid.Children.Add(galleryView, 0, 0);

            Content = grid;
        }

        /// <summary>
        /// Returns one slide sized to the whole screen. A non-empty imageName gives label, image
        /// and one button; an empty imageName gives the final slide, with the label in the top part
        /// and the buttons below it.
        /// </summary>
        StackLayout CreateStackLayout(string text, Color textColor, string imageName)
        {
            var skipSignInButton = false;
            // The state is read once, when the slide is built, so a later sign-in does not change
            // buttons already created.
            if (authenticationStateMachine.CurrentState == AuthenticationState.Authenticated)
            {
                skipSignInButton = true;
            }

            // Image height is half the screen height, or 60% on screens at least 667 dips tall,
            // capped at 443. Examples: 568 gives 284; 736 gives 441.6; 1024 gives 614.4, capped to
            // 443.
            var maxImageHeight = display.DipHeight() * 0.5;
            if (display.DipHeight() >= 667) //6 and above
            {
                maxImageHeight = display.DipHeight() * 0.6;
            }

            if (maxImageHeight > 443)
            {
                maxImageHeight = 443;
            }

            // The label expands vertically, which on image slides pushes the image and button
            // apart.
            var label = new Label
            {
                Text = text,
                TextColor = textColor,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                XAlign = TextAlignment.Center,
                LineBreakMode = LineBreakMode.WordWrap,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label))
            };

            // Width and height requests equal the screen, so each gallery page shows exactly one
            // slide.
            var stackLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = display.DipWidth(),
                HeightRequest = display.DipHeight(),
                Padding = new Thickness(30, 30, 30, 45),
                Spacing = 15,
                Children =
                {
                    label
                }
            };
                
            // An empty string marks the final slide; any other name is loaded as a file image.
            if (imageName != string.Empty)
            {
                var image = new Image
                {
                    HeightRequest = maxImageHeight,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Source = ImageSource.FromFile(imageName)
                };

                // This check and the negated one below are exclusive, so exactly one button
                // follows the image.
                if (skipSignInButton)
                {
                    var doneButton = new Button
                    {
                        Text = StringResources.DoneWWButton.SkuCasing(),
                        WidthRequest = 160,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.EndAndExpand,
                        StyleId = "btnDone",
                    };

                    // Binds by name to DoneCommand on whatever object is the binding context.
                    doneButton.SetBinding(Button.CommandProperty, new Binding(nameof(WelcomeWalkthroughPageModel.DoneCommand)));

                    stackLayout.Children.Add(image);
                    stackLayout.Children.Add(doneButton);
                }

                // A single log-in/register button is used here; the skip option appears only on
                // the final slide.
                if (!skipSignInButton)
                {
                    var logUpInButton = new Button
                    {
                        Text = StringResources.LogInOrRegisterWWButton.SkuCasing(),
                        VerticalOptions = LayoutOptions.End,
                        StyleId = "btnLogInOrRegister",
                    };

                    logUpInButton.SetBinding(Button.CommandProperty, new Binding(nameof(WelcomeWalkthroughPageModel.SignUpSignInCommand)));

                    stackLayout.Children.Add(image);
                    stackLayout.Children.Add(logUpInButton);
                }
            }
            else
            {
                // Final slide: the layout fills the page and the label takes a fixed band at the
                // top. On a 667-dip screen that band is 667 × 0.35 = 233.45 dips, with its text
                // centered vertically inside it.
                stackLayout.VerticalOptions = LayoutOptions.Fill;
                label.HeightRequest = stackLayout.HeightRequest * 0.35;
                label.VerticalOptions = LayoutOptions.Start;
                label.YAlign = TextAlignment.Center;

                if (skipSignInButton)
                {
                    // Signed-in users see only a Done button; its caption is a fixed string rather
                    // than a SkuCasing resource.
                    var doneButton = new Button
                    {
                        Text = "Done",
                        WidthRequest = 160,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center,
                    };
                    doneButton.SetBinding(Button.CommandProperty, new Binding(nameof(WelcomeWalkthroughPageModel.DoneCommand)));
                    stackLayout.Children.Add(doneButton);
                }

                // Signed-out users get two stacked choices: log in or register, and skip for now.
                if (!skipSignInButton)
                {
                    var logUpInButton = new Button
                    {
                        Text = StringResources.LogInOrRegisterWWButton.SkuCasing(),
                        StyleId = "btnLogInOrRegister",
                    };
                    logUpInButton.SetBinding(Button.CommandProperty, new Binding(nameof(WelcomeWalkthroughPageModel.SignUpSignInCommand)));

                    // OnSku is handed six per-SKU color factories; only the first and third are
                    // supplied, and the rest are null.
                    var skipButton = new Button
                    {
                        Text = StringResources.SkipForNowWWButton.SkuCasing(),
                        BackgroundColor = SkuData.OnSku(() => ColorPalette.Transparent, null, () => ColorPalette.LightGray, null, null, null),
                        TextColor = ColorPalette.PrimaryAppColor,
                        StyleId = "btnSkipForNow",
                    };
                    skipButton.SetBinding(Button.CommandProperty, new Binding(nameof(WelcomeWalkthroughPageModel.SkipSignInCommand)));

                    // The inner stack fills the width with 30-dip side padding and keeps the two
                    // buttons 10 dips apart.
                    var stackLayoutInside = new StackLayout
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.Center,
                        Padding = new Thickness(30, 0),
                        Spacing = 10,
                        Children =
                        {
                            logUpInButton,
                            skipButton
                        }
                    };

                    stackLayout.Children.Add(stackLayoutInside);
                }
            }

            // The caller wraps the result in a ContentView before adding it to the gallery list.
            return stackLayout;
        }
    }
}
