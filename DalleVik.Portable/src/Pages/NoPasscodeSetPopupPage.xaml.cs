/*
 * Popup page whose constructor builds its layout from the compiled XAML markup.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;
using DalleVik.Portable.Controls.Buttons;

namespace DalleVik.Portable.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NoPasscodeSetPopupPage : PopupPage, INavigablePage
	{
		public event EventHandler PageAppearing;

		public NoPasscodeSetPopupPage()
		{
			// Must run before any named XAML element is touched.
			InitializeComponent();
		}
	}
}
