/*
 * Builds a scrollable pane showing the waypoint's photo and an ADD PHOTO button; all bindings
 * resolve against the inherited BindingContext, expected to be a WaypointDrawerViewModel.
 */
using Xamarin.Forms;
using DalleVik.Portable.PageModels;

namespace DalleVik.Portable.Pages
{
	public class WaypointPhotosView : ScrollView
	{
		public WaypointPhotosView ()
		{
			HorizontalOptions = LayoutOptions.FillAndExpand;
			VerticalOptions = LayoutOptions.FillAndExpand;
			Padding = new Thickness (0, 15, 0, 0);

			var photo = new Image () {
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center,
				Aspect = Aspect.AspectFit,
			};
			// ImageFile is a string, so a converter produces the ImageSource the Image needs.
			photo.SetBinding<WaypointDrawerViewModel> (Image.SourceProperty, vm => vm.Waypoint.ImageFile, converter: new StringToImageSourceConverter (false));

			var button = new Button {
				Text = "ADD PHOTO",
				WidthRequest = 200,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center
			};
			button.SetBinding<WaypointDrawerViewModel> (Button.CommandProperty, vm => vm.AddPhoto);
			// Visibility and enablement both invert HasPhoto, so the button appears and can be
			// tapped only while the waypoint has no photo.
			button.SetBinding<WaypointDrawerViewModel> (VisualElement.IsVisibleProperty, vm => vm.HasPhoto, converter: new ReverseBooleanConverter ());
			button.SetBinding<WaypointDrawerViewModel> (VisualElement.IsEnabledProperty, vm => vm.HasPhoto, converter: new ReverseBooleanConverter ());

			var stackLayout = new StackLayout {
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.Fill,
				Padding = new Thickness (0, 0, 0, 0),
				Spacing = 0
			};
			// The button is added before the photo, so when shown it sits above the image.
			stackLayout.Children.Add (button);
			stackLayout.Children.Add (photo);

			Content = stackLayout;
		}
	}
}
