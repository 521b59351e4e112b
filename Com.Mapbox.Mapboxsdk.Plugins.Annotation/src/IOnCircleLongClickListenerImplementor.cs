/*
 * Adapts the Java circle long-click callback to a managed EventHandler. The Java peer is created
 * first, then the sender is stored. Each OnAnnotationLongClick call raises Handler with new args
 * and returns their Handled flag.
 */
using System;
using Android.Runtime;


namespace Com.Mapbox.Mapboxsdk.Plugins.Annotation {
	[global::Android.Runtime.Register ("mono/com/mapbox/mapboxsdk/plugins/annotation/OnCircleLongClickListenerImplementor")]
	internal sealed class IOnCircleLongClickListenerImplementor : global::Java.Lang.Object, global::Com.Mapbox.Mapboxsdk.Plugins.Annotation.IOnCircleLongClickListener {
		object sender;

		public EventHandler<CircleLongClickEventArgs> Handler;
		public IOnCircleLongClickListenerImplementor (object sender) :
			base (
				global::Android.Runtime.JNIEnv.StartCreateInstance ("mono/com/mapbox/mapboxsdk/plugins/annotation/OnCircleLongClickListenerImplementor", "()V"),
				JniHandleOwnership.TransferLocalRef)
		{
			global::Android.Runtime.JNIEnv.FinishCreateInstance (this.Handle, "()V");
			this.sender = sender;
		}

		/// <summary>
		/// With no handler attached the result is false; otherwise Handled starts true and the
		/// result is false only if a handler clears it.
		/// </summary>
		public bool OnAnnotationLongClick (global::Com.Mapbox.Mapboxsdk.Plugins.Annotation.Circle circle)
		{
			var __h = Handler;
			if (__h == null)
				return default (bool);
			var __e = new CircleLongClickEventArgs (true, circle);
			__h (sender, __e);
			return __e.Handled;
		}

		/// <summary>
		/// True once Handler is null, so no subscriber remains.
		/// </summary>
		internal static bool __IsEmpty (IOnCircleLongClickListenerImplementor value)
		{
			return value.Handler == null;
		}
	}
}
