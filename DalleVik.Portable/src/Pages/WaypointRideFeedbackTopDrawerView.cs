/*
 * A top drawer that shows only a centred MoveMapToSetLocation label, with its close button and its
 * buttons-and-details row hidden.
 */
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    public class WaypointRideFeedbackTopDrawerView : TopDrawerView
    {
        public WaypointRideFeedbackTopDrawerView()
        {
            IsCloseButtonVisible = false;
            ButtonsAndDetailsRowIsVisisble = false;

            // This runs after both flags are set, so the layout is built with them already in
            // place.
            LayoutDrawerView();
        }

        protected override View CreateSummary()
        {
            return new Label
            {
                Text = StringResources.MoveMapToSetLocation,
                FontSize = FontHelper.Medium,
                Margin = 15,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };
        }
    }
}
