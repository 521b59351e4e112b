// Stands in for Mapbox's Android gestures library: detectors keep their thresholds; no touch input reaches them.
using System.Collections.Generic;

namespace Com.Mapbox.Android.Gestures
{
    public class MoveGestureDetector : Java.Lang.Object
    {
        /// <summary>
        /// Nothing in this stub sets CurrentEvent, so it stays null unless assigned. In the library
        /// it holds the touch event being processed.
        /// </summary>
        public global::Android.Views.MotionEvent CurrentEvent { get; set; }
    }

    public class RotateGestureDetector : Java.Lang.Object
    {
        public float AngleThreshold { get; set; } = 15.3f;
    }

    public class ShoveGestureDetector : Java.Lang.Object
    {
        public float PixelDeltaThreshold { get; set; } = 24;
    }

    public class AndroidGesturesManager : Java.Lang.Object
    {
        public const int GestureTypeScroll = 0, GestureTypeScale = 1, GestureTypeRotate = 2, GestureTypeShove = 3;
        public RotateGestureDetector RotateGestureDetector { get; } = new RotateGestureDetector();
        public ShoveGestureDetector ShoveGestureDetector { get; } = new ShoveGestureDetector();
        public MoveGestureDetector MoveGestureDetector { get; } = new MoveGestureDetector();
        public IList<ICollection<Java.Lang.Integer>> MutuallyExclusiveGestures { get; } = new List<ICollection<Java.Lang.Integer>>();
    }
}

