/*
 * Declares a Xamarin.Forms page whose empty constructor sets no content or bindings.
 */
using Xamarin.Forms;
using System.Reactive;
using System.Reactive.Linq;
using XLabs.Platform.Services;

namespace DalleVik.Portable
{
	public class ArchivedTroubleCodesListPage : ContentPage
	{
		public ArchivedTroubleCodesListPage()
		{
		}
	}
}
