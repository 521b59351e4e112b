/*
 * Code-behind for a page whose XAML is compiled at build time; the constructor loads that XAML,
 * and the page gives its base class a fixed load priority.
 */
using System.Reactive.Disposables;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;
using System.Reactive.Linq;
using DalleVik.Portable.Controls;

namespace DalleVik.Portable.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ActivityPage : LazyLoadPageBase
    {
		public ActivityPage()
		{
			InitializeComponent();
		}

        public override int LoadPriority => 1;
    }
}
