/*
 * Hides the soft keyboard for the view that has focus in MainActivity's window. The showing and
 * hiding events are never raised in this class, and the listening methods do nothing.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using DalleVik.Portable.Services;
using Android.Views.InputMethods;

namespace DalleVik.Droid
{
	public class KeyboardService : IKeyboardService
	{
		public event EventHandler<KeyboardHeightEventArgs> KeyboardShowing;
		public event EventHandler<KeyboardHeightEventArgs> KeyboardHiding;
		
		public void HideKeyboard()
		{
			// With no focused view there is no window token to pass, so nothing is hidden.
			View view = MainActivity.Activity.Window.CurrentFocus;
			if (view != null)
			{
				var inputMethodManager = Android.App.Application.Context.GetSystemService(Context.InputMethodService) as InputMethodManager;
				if (inputMethodManager != null)
				{
					inputMethodManager.HideSoftInputFromWindow(view.WindowToken, HideSoftInputFlags.NotAlways);
				}
			}
		}

		public void StartListening()
		{
		}

		public void StopListening()
		{
		}
	}
}
