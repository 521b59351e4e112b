/*
 * Shows a drawer with a single secondary button that runs SetWaypointLocationCommand, sized to the
 * button's requested height plus 15 of padding above and below.
 */
using DalleVik.Portable.Controls.Buttons;
using DalleVik.Portable.Services;
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    public class SetWaypointLocationBottomDrawerView : BottomDrawerView
    {
        public SetWaypointLocationBottomDrawerView(DeviceInformationServiceBase deviceService) : base(deviceService)
        {
            AddContentToLayout();
        }

        private void AddContentToLayout()
        {
            const int padding = 15;
            Padding = padding;

            var button = new ButtonSecondary
            {
                AutomationId = "btnSetLocation",
                Text = StringResources.SetFeedbackLocationBottomDrawerViewSetLocationButton.ToTitleCase(),
                StyleId = "btnWaypointAtMyLocation"
            };
            // The binding uses the default mode, so a later change to SetWaypointLocationCommand
            // reaches the button.
            button.SetBinding(Button.CommandProperty, "SetWaypointLocationCommand");
            Children.Add(button);

            // Example: a HeightRequest of 50 gives 80. The result depends on the HeightRequest the
            // button holds at construction.
            DrawerHeight = padding * 2 + button.HeightRequest;
        }
    }
}
