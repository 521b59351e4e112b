/*
 * Shows a popup that asks what to do about a vehicle display-name conflict. It displays a message
 * bound to ConflictTitle and three buttons whose commands are bound to Replace, Keep Both and
 * Cancel commands on VehicleDisplayNameConflictPopupModel. The content is built in OnAppearing and
 * not in the constructor. It is wrapped in a white frame that is added to the base page's Overlay.
 */
using DalleVik.Portable.Controls.Buttons;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Services;
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    public class VehicleDisplayNameConflictPopup : PopupPageBase
    {
        Frame containerFrame;
        
        public VehicleDisplayNameConflictPopup(VehicleDisplayNameConflictPopupModel pageModel, DeviceInformationServiceBase deviceInformationService) : base(pageModel, deviceInformationService)
        {
        }
        
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The content is built each time the popup appears. It is not built when the page is
            // created.
            SetViewContent();
        }

        /// <summary>
        /// The frame holds a single-cell grid with the content stack inside. A small upward
        /// translation moves it slightly above centre.
        /// </summary>
        private  void SetViewContent()
        {
            var grid = new Grid();
            grid.Children.Add(CreateContentStack());

            containerFrame = new Frame
            {
                CornerRadius = Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS ? 5 : 2,
                Padding = 4,
                BackgroundColor = ColorPalette.White,
                HasShadow = false,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                TranslationY = -15,
                Content = grid
            };
            Overlay.Children.Add(containerFrame);
            Overlay.Padding = new Thickness(20,5);
        }

        /// <summary>
        /// The children are added from top to bottom: the message, then Replace, Keep Both and
        /// Cancel.
        /// </summary>
        private StackLayout CreateContentStack()
        {
            var stack = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(10,10,10,12),
                Spacing = 20
            };

            stack.Children.Add(CreateMessage());
            stack.Children.Add(ReplaceButton());
            stack.Children.Add(KeepBothButton());
            stack.Children.Add(CancelButton());

            return stack;
        }

        private Label CreateMessage()
        {
            var label = new Label
            {
                FontSize = FontHelper.Medium,
                TextColor = ColorPalette.Black,
                Margin = new Thickness(0,15,0,20),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
            };
            // This binding sets no source of its own. It resolves ConflictTitle against the
            // binding context that the popup passes down.
            label.SetBinding(Label.TextProperty, $"{nameof(VehicleDisplayNameConflictPopupModel.ConflictTitle)}");

            return label;
        }

        private Button ReplaceButton()
        {
            // Only the command is bound here, without a separate source. Pressing the button runs
            // ReplaceButtonCommand on the inherited binding context.
            var button = new ButtonPrimary()            {                Text = StringResources.VehicleDisplayNameConflictPopupReplace            };            button.SetBinding(Xamarin.Forms.Button.CommandProperty,
                $"{nameof(VehicleDisplayNameConflictPopupModel.ReplaceButtonCommand)}");
            
            return button;
        }

        private Button KeepBothButton()
        {
            // This is styled as a secondary button. It runs KeepBothButtonCommand from the
            // inherited binding context.
            var button = new ButtonSecondary()            {                Text = StringResources.VehicleDisplayNameConflictPopupKeepBoth            };            button.SetBinding(Xamarin.Forms.Button.CommandProperty,
                $"{nameof(VehicleDisplayNameConflictPopupModel.KeepBothButtonCommand)}");
            
            return button;
        }

        private Button CancelButton()
        {
            // Cancel is styled the same as Keep Both. It runs CancelButtonCommand.
            var button = new ButtonSecondary()            {                Text = StringResources.VehicleDisplayNameConflictPopupCancel            };            button.SetBinding(Xamarin.Forms.Button.CommandProperty,
                $"{nameof(VehicleDisplayNameConflictPopupModel.CancelButtonCommand)}");
            
            return button;
        }
    }
}
