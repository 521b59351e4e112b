/*
 * Shows a single image from an embedded resource, stretched with Aspect.Fill to fill the
 * zero-padding stack whatever its aspect ratio.
 */
using Xamarin.Forms;
using DalleVik.Portable.PageModels;

namespace DalleVik.Portable.Pages
{
	public class DealerReadPageMapView : StackLayout
	{
		public DealerReadPageMapView ()
		{
			Padding = 0;
			Spacing = 0;
			VerticalOptions = LayoutOptions.Fill;
			Image image = new Image () {
				VerticalOptions = LayoutOptions.FillAndExpand,
				Aspect = Aspect.Fill,
				Source = ImageSource.FromResource("DalleVik.Portable.Resources.DeleteMeMap.jpg")
			};
	
			Children.Add (image);
		} 
	}

}
