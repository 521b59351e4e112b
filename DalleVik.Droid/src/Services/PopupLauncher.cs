/*
 * Shows a Xamarin.Forms page as a popup by rendering it with the application context and adding
 * the native view on top of MainActivity's decor view. The returned task is already complete, so
 * awaiting it doesn't wait for the popup.
 */
using System.Threading.Tasks;

using DalleVik.Portable;
using static DalleVik.Portable.PageBase;

namespace DalleVik.Droid.Services
{
    public class PopupLauncher : IPopupLauncher
    {

		public Task ShowPopup (DisplayPopupRequestedEventArgs args)
		{
            var renderer = Xamarin.Forms.Platform.Android.Platform.CreateRendererWithContext (
                args.PageToDisplay, global::Android.App.Application.Context);

            ((global::Android.Views.ViewGroup)MainActivity.Activity.Window.DecorView).AddView (renderer.View);

			return Task.CompletedTask;
		}
	}
}
