/*
 * Adapts the Java circle click callback to a managed EventHandler. The constructor creates the
 * Java peer for its registered class before storing the sender. Each OnAnnotationClick call builds
 * fresh args, runs Handler with that sender and returns the Handled flag.
 */
using System;
using Android.Runtime;


namespace Com.Mapbox.Mapboxsdk.Plugins.Annotation {
	[global::Android.Runtime.Register ("mono/com/mapbox/mapboxsdk/plugins/annotation/OnCircleClickListenerImplementor")]
	internal sealed class IOnCircleClickListenerImplementor : global::Java.Lang.Object, global::Com.Mapbox.Mapboxsdk.Plugins.Annotation.IOnCircleClickListener {
		object sender;

		public EventHandler<CircleClickEventArgs> Handler;
		public IOnCircleClickListenerImplementor (object sender) :
			base (
				global::Android.Runtime.JNIEnv.StartCreateInstance ("mono/com/mapbox/mapboxsdk/plugins/annotation/OnCircleClickListenerImplementor", "()V"),
				JniHandleOwnership.TransferLocalRef)
		{
			global::Android.Runtime.JNIEnv.FinishCreateInstance (this.Handle, "()V");
			this.sender = sender;
		}

		/// <summary>
		/// Returns false when no handler is attached; otherwise Handled starts true, so the result
		/// is false only if a handler clears it.
		/// </summary>
		public bool OnAnnotationClick (global::Com.Mapbox.Mapboxsdk.Plugins.Annotation.Circle circle)
		{
			var __h = Handler;
			if (__h == null)
				return default (bool);
			var __e = new CircleClickEventArgs (true, circle);
			__h (sender, __e);
			return __e.Handled;
		}

		/// <summary>
		/// True once Handler is null, meaning no subscriber remains.
		/// </summary>
		internal static bool __IsEmpty (IOnCircleClickListenerImplementor value)
		{
			return value.Handler == null;
		}
	}
}
