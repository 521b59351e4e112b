using Xamarin.Forms;
using System.Reactive;
using System.Reactive.Linq;
using RierXApp.Portable.IOC;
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
