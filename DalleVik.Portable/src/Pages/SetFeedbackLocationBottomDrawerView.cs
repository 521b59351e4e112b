/*
 * Shows a drawer with a single secondary button that runs SetLocationCommand from the inherited
 * binding context. Its fixed height is the button's requested height plus 15 of padding above and
 * below.
 */
using DalleVik.Portable.Controls.Buttons;
using DalleVik.Portable.Services;
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    public class SetFeedbackLocationBottomDrawerView : BottomDrawerView
    {
        public SetFeedbackLocationBottomDrawerView(DeviceInformationServiceBase deviceService) : base(deviceService)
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
                Text = StringResources.SetFeedbackLocationBottomDrawerViewSetLocationButton,
                FontSize = FontHelper.Medium
            };
            // With OneTime, the command is read only when the binding context is applied, so later
            // changes to SetLocationCommand do not reach the button.
            button.SetBinding(Button.CommandProperty, "SetLocationCommand", BindingMode.OneTime);
            Children.Add(button);

            // Example: a HeightRequest of 50 gives 80. The result depends on the HeightRequest
            // that ButtonSecondary holds at this point.
            DrawerHeight = padding * 2 + button.HeightRequest;
        }
    }
}
