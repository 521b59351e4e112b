/*
 * Renders SwipeView on Android by passing every touch on the native view to a GestureDetector. The
 * detector's listener turns flings into swipe calls on the current Forms element, and the renderer
 * gives it each new element as it changes.
 */
using Android.Content;
using Android.Views;
using DalleVik.Droid;
using DalleVik.Portable.Controls;
using Xamarin.Forms.Platform.Android.AppCompat;

[assembly: Xamarin.Forms.ExportRenderer(typeof(DalleVik.Portable.Controls.SwipeView), typeof(DalleVik.Droid.SwipeViewRenderer))]

namespace DalleVik.Droid
{
	public class SwipeViewRenderer : ViewRenderer<SwipeView, Android.Views.View>
	{
		GestureListener gestureListener;
		GestureDetector gestureDetector;

		public SwipeViewRenderer(Context context) : base(context)
		{
			gestureListener = new GestureListener();
			gestureDetector = new GestureDetector(context, gestureListener);
		}

		public override bool OnTouchEvent(MotionEvent e)
		{
			gestureDetector.OnTouchEvent(e);
			// Returning true claims the gesture, so the move and up events after the down still
			// reach the detector.
			return true;
		}

		protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<SwipeView> e)
		{
			// Set before the base call; when the element is removed, NewElement is null and the
			// null-conditional calls in OnFling do nothing.
			gestureListener.SwipeView = e.NewElement;
			base.OnElementChanged(e);
		}
	}

	public class GestureListener : GestureDetector.SimpleOnGestureListener
	{
		public SwipeView SwipeView { get; set; }

		public override void OnLongPress(MotionEvent e)
		{
			base.OnLongPress(e);
		}

		public override bool OnDoubleTap(MotionEvent e)
		{
			return base.OnDoubleTap(e);
		}

		public override bool OnDoubleTapEvent(MotionEvent e)
		{
			return base.OnDoubleTapEvent(e);
		}

		public override bool OnSingleTapUp(MotionEvent e)
		{
			return base.OnSingleTapUp(e);
		}

		public override bool OnDown(MotionEvent e)
		{
			return base.OnDown(e);
		}

		/// <summary>
		/// The larger axis decides the direction, and on a tie the vertical branch is used. The
		/// distance and the velocity must each exceed 100. Example: diffX -150, diffY 40, velocityX
		/// -500 is horizontal and passes both limits, so OnSwipeLeft fires.
		/// </summary>
		public override bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
		{
			int SWIPE_THRESHOLD = 100;
			int SWIPE_VELOCITY_THRESHOLD = 100;
			float diffY = e2.GetY() - e1.GetY();
			float diffX = e2.GetX() - e1.GetX();
			if (System.Math.Abs(diffX) > System.Math.Abs(diffY))
			{
				if (System.Math.Abs(diffX) > SWIPE_THRESHOLD && System.Math.Abs(velocityX) > SWIPE_VELOCITY_THRESHOLD)
				{
					if (diffX > 0)
					{
						SwipeView?.OnSwipeRight();
					}
					else
					{
						SwipeView?.OnSwipeLeft();
					}
				}
			}
			else if (System.Math.Abs(diffY) > SWIPE_THRESHOLD && System.Math.Abs(velocityY) > SWIPE_VELOCITY_THRESHOLD)
			{
				if (diffY > 0)
				{
					SwipeView?.OnSwipeDown();
				}
				else
				{
					SwipeView?.OnSwipeUp();
				}
			}
			return base.OnFling(e1, e2, velocityX, velocityY);
		}

		public override bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
		{
			return base.OnScroll(e1, e2, distanceX, distanceY);
		}

		public override void OnShowPress(MotionEvent e)
		{
			base.OnShowPress(e);
		}

		public override bool OnSingleTapConfirmed(MotionEvent e)
		{
			return base.OnSingleTapConfirmed(e);
		}
	}
}
