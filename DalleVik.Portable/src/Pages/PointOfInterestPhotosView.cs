/*
 * Shows a point of interest's photo centred and scaled to fit without distortion, inside a
 * vertically scrolling view whose binding context is expected to be a
 * PointOfInterestDrawerViewModel.
 */
using System.Linq.Expressions;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
	public class PointOfInterestPhotosView : ScrollView
	{
		public PointOfInterestPhotosView()
		{
			HorizontalOptions = LayoutOptions.FillAndExpand;
			VerticalOptions = LayoutOptions.FillAndExpand;
			Padding = new Thickness(0, 15, 0, 0);				

			var image = new Image { 
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center,
				Aspect = Aspect.AspectFit,
			};
			// The view model exposes Photo as a string, and StringToImageSourceConverter turns it
			// into the ImageSource the Image needs.
			image.SetBinding(Image.SourceProperty, (PointOfInterestDrawerViewModel vm) => vm.PointOfInterest.Photo, converter: new StringToImageSourceConverter(false));
		
			var container = new StackLayout {
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.Fill,
				Padding = new Thickness(0, 0, 0, 30),
				Spacing = 0,
				Children = {
					image
				}
			};

			Content = image;
		}
	}
}
