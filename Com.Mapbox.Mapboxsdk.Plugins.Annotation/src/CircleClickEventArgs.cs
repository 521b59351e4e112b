/*
 * Carries a click on a circle to managed handlers, with a writable Handled flag that is read back
 * after they run.
 */
using System;
using System.Dynamic;

using Android.Runtime;

using Com.Mapbox.Mapboxsdk.Plugins.Annotation;

using Java.Interop;
using Java.Lang;

namespace Com.Mapbox.Mapboxsdk.Plugins.Annotation {
		public class CircleClickEventArgs : global::System.EventArgs {
			bool handled;
			public bool Handled {
				get {return handled; }
				set { handled = value;}
			}

			/// <summary>
			/// Handled starts as the given value; the click listener here passes true, so a handler
			/// that leaves it alone reports the click as handled.
			/// </summary>
			public CircleClickEventArgs (bool handled, global::Com.Mapbox.Mapboxsdk.Plugins.Annotation.Circle circle) : base ()
			{
				this.handled = handled;
				this.circle = circle;
			}

			global::Com.Mapbox.Mapboxsdk.Plugins.Annotation.Circle circle;
			public global::Com.Mapbox.Mapboxsdk.Plugins.Annotation.Circle Circle {
				get { return circle; }
			}

		}
}
