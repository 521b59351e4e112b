using System;
using Android.Views;

namespace DalleVik.Droid.CustomRenderers
{
	class ButtonTouchListener : Java.Lang.Object, View.IOnTouchListener
	{
		public Action<bool> Pressed { get; set; }
		/// <summary>
		/// Down and Up are consumed so the hold starts and ends here; Pressed must be set before
		/// any touch arrives.
		/// </summary>
		public bool OnTouch(View v, MotionEvent e)
		{
			if (e.Action == MotionEventActions.Down)
			{
				Pressed(true);
				return true;
			}
			else if (e.Action == MotionEventActions.Up || e.Action == MotionEventActions.Cancel)
			{
				Pressed(false);
				return true;
			}

			// Other actions such as Move fall through unconsumed; Cancel reports a release
			// like Up.
			return false;
		}
	}
}
