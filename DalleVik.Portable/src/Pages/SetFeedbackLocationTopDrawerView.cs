/*
 * Fills a top drawer with a single white-backed label showing the SetFeedbackLocationMoveMap text,
 * after hiding the close button and the buttons/details row.
 */
using Xamarin.Forms;
using Xamarin.Essentials;

namespace DalleVik.Portable.Pages
{
	public class SetFeedbackLocationTopDrawerView : TopDrawerView
	{
		public SetFeedbackLocationTopDrawerView()
		{
			IsCloseButtonVisible = false;
			ButtonsAndDetailsRowIsVisisble = false;

			LayoutDrawerView();
		}

		protected override View CreateSummary()
		{
            string text = StringResources.SetFeedbackLocationMoveMap;

            var locationLabel = new Label()
			{
                Text = text,
				FontSize = FontHelper.Medium,
				Margin = 15,
                AutomationId = "lblSetFeedbackLocation"
            };

            // Keeps the label in the accessibility tree so screen readers can reach it.
            locationLabel.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);

            var stackLayout = new StackLayout();
			stackLayout.Children.Add(locationLabel);
            stackLayout.BackgroundColor = ColorPalette.White;

			return stackLayout;
		}
	}
}
