/*
 * Popup page for confirming account deletion, built from compiled XAML, that satisfies
 * INavigablePage by forwarding its Disappearing event and BindingContext to the base page.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DeleteAccountConfirmPopupPage : PopupPage, INavigablePage
	{
		public event EventHandler PageAppearing;

		public DeleteAccountConfirmPopupPage ()
		{
			InitializeComponent ();
		}

		event EventHandler INavigablePage.Disappearing
		{
			add { base.Disappearing += value; }
			remove { base.Disappearing -= value; }
		}

		object INavigablePage.BindingContext
		{
			get { return base.BindingContext; }
			set { base.BindingContext = value; }
		}
	}
}
