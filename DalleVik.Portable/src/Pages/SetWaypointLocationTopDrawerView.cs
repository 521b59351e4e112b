/*
 * Fills a top drawer with one white-backed label showing the SetWaypointLocationMoveMap text; the
 * constructor hides the close button and the buttons/details row before LayoutDrawerView.
 */
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
	public class SetWaypointLocationTopDrawerView : TopDrawerView
	{
		public SetWaypointLocationTopDrawerView()
		{
			IsCloseButtonVisible = false;
			ButtonsAndDetailsRowIsVisisble = false;

			LayoutDrawerView();
		}

		protected override View CreateSummary()
		{
			var locationLabel = new Label()
			{
				Text = StringResources.SetWaypointLocationMoveMap,
				FontSize = FontHelper.Medium,
				Margin = 15
			};

			var stackLayout = new StackLayout();
			stackLayout.Children.Add(locationLabel);
			stackLayout.BackgroundColor = ColorPalette.White;

			return stackLayout;
		}
	}
}
