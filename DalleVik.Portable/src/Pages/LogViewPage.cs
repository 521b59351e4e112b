/*
 * Builds a page with device info above a scrollable log label bound to the model's display text,
 * and runs the model's log refresh each time the page appears.
 */
using Xamarin.Forms;
using DalleVik.Portable.PageModels;
using System.Linq.Expressions;
using XLabs.Platform.Device;

namespace DalleVik.Portable.Pages
{
	public class LogViewPage : ContentPage
	{
		LogViewPageModel pageModel;

		public LogViewPage(LogViewPageModel pageModel)
		{
			Label textLabel =  new Label ();
			textLabel.FontSize = Device.GetNamedSize (NamedSize.Small, typeof(Label));
			textLabel.SetBinding (Label.TextProperty, (LogViewPageModel m) => m.LogDataForDisplay);

			StackLayout stack = new StackLayout ();

			// Device info is copied once at construction rather than bound, so later changes are
			// not shown.
			stack.Children.Add (new Label{ Text = pageModel.DeviceInfo });
			stack.Children.Add (new ScrollView{ Content = textLabel });

			Content = stack;

			this.pageModel = pageModel;
		}

		protected override void OnAppearing ()
		{
			base.OnAppearing ();
			// Runs on every appearance, not only the first.
			pageModel.RefreshLog.Execute (null);
		}
	}
}
