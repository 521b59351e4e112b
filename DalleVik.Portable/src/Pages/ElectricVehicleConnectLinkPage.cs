/*
 * Builds a static "connect to link" page that gives Bluetooth pairing instructions and has no
 * bindings or event handlers. A three-row grid pairs the step numbers with the step text and sits
 * inside a fixed-width stack. The page places that stack and a larger prompt label in an
 * AbsoluteLayout using proportional positions, with the stack near the top and the prompt near the
 * bottom. All text on the page is fixed in code.
 */
using DalleVik.Portable.PageModels;
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    public class ElectricVehicleConnectLinkPage : ContentPageBase
    {
        public ElectricVehicleConnectLinkPage()
        {
            Title = "Connect To Link";

            BackgroundPlates = DalleVik.Portable.Background.GetEVDashboardCloudPlates();

            // With zero padding, the AbsoluteLayout gets the page's full area as the base for its
            // proportional positions.
            Padding = new Thickness(0);

            // End and top alignment puts the digits flush against the step text and keeps them on
            // the first line when a step wraps.
            var pairingInfoNumber1Label = new Label
            { 
                Text = "1.", 
                XAlign = TextAlignment.End,
                YAlign = TextAlignment.Start
            };
        
            var pairingInfoNumber2Label = new Label
            { 
                Text = "2.", 
                XAlign = TextAlignment.End,
                YAlign = TextAlignment.Start,
            };
            
            var pairingInfoNumber3Label = new Label
            { 
                Text = "3.", 
                XAlign = TextAlignment.End,
                YAlign = TextAlignment.Start
            };

            var pairingInfo1Label = new Label
            {
                Text = "Turn on your GEM and stay near it.",
            };

            var pairingInfo2Label = new Label
            {
                Text = "Open your Bluetooth settings and make sure Bluetooth is turned on.",
            };

            var pairingInfo3Label = new Label
            {
                Text =
                    "From the Bluetooth menu, select your GEM. It will be named something like \"AlbeTia-00062626F6EB\"."
            };
            
            // The rows are Auto, so each one grows to fit its wrapped step text. Column 0 is Auto
            // and sizes to the widest number. Column 1 is star-sized and takes whatever width is
            // left.
            var pairingInfo = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    RowDefinitions = new RowDefinitionCollection()
                    {
                        new RowDefinition
                        { 
                            Height = GridLength.Auto
                        },
                        new RowDefinition
                        { 
                            Height = GridLength.Auto
                        },
                        new RowDefinition
                        {
                            Height = GridLength.Auto
                        }
                    },

                    ColumnDefinitions = new ColumnDefinitionCollection()
                    {
                        new ColumnDefinition
                        { 
                            Width = GridLength.Auto 
                        }, 
                        new ColumnDefinition
                        { 
                            Width = new GridLength(1, GridUnitType.Star) 
                        }, 
                    }
                };
                
                // Children.Add(view, left, top) takes the column first, so the three numbers go
                // into column 0 at rows 0, 1 and 2.
                pairingInfo.Children.Add(pairingInfoNumber1Label, 0, 0);
                pairingInfo.Children.Add(pairingInfoNumber2Label, 0, 1);
                pairingInfo.Children.Add(pairingInfoNumber3Label, 0, 2);
                
                pairingInfo.Children.Add(pairingInfo1Label, 1, 0);
                pairingInfo.Children.Add(pairingInfo2Label, 1, 1);
                pairingInfo.Children.Add(pairingInfo3Label, 1, 2);
                
            // A WidthRequest of 220 limits the grid's width, which makes the step text wrap. For
            // example, if the number column measures 20, the text column gets 200.
            var optionsView = new StackLayout
            {
                VerticalOptions = LayoutOptions.Fill,
                WidthRequest = 220,
                Children =
                {
                    pairingInfo
                }
            };
            
            var pairingInfoLabel = new Label
            {
                Text = "Connect your GEM via Bluetooth to continue.",
                FontAttributes = FontAttributes.None,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                TextColor = ColorPalette.Black,
                XAlign = TextAlignment.Center
            };

            // The bottom padding of 20 keeps the prompt clear of the page's lower edge.
            var labelView = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(10, 0, 10, 20), 
                Children =
                {
                    pairingInfoLabel
                }
            };
            

            // Despite its variable name, this is an AbsoluteLayout, and it positions both child
            // stacks.
            var relativelayout = new AbsoluteLayout 
            { 
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0),
            };


            // PositionProportional makes x and y fractions of the free space. For x = 0.5 on a
            // 360-wide layout holding a 220-wide view, x = (360 − 220) × 0.5 = 70, which centres
            // the view.
            AbsoluteLayout.SetLayoutFlags(optionsView, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(optionsView, new Rectangle(0.5, 0.2, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            
            AbsoluteLayout.SetLayoutFlags(labelView, AbsoluteLayoutFlags.PositionProportional);
            // A y of 0.9 places the prompt near the bottom. For example, in a layout 600 high with
            // a view 80 high, y = (600 − 80) × 0.9 = 468.
            AbsoluteLayout.SetLayoutBounds(labelView, new Rectangle(0.5, 0.9, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

            // Children added later draw above earlier ones, so the prompt covers the instructions
            // if the two views overlap on a short screen.
            relativelayout.Children.Add(optionsView);
            relativelayout.Children.Add(labelView);

            Content = relativelayout;
        }
    }
}
