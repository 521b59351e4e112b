/*
 * Bridges a Java symbol-click callback to a .NET event handler. The constructor creates the Java
 * peer and stores the sender, and each click invokes Handler with that sender.
 */
using System;
using Android.Runtime;

namespace Com.Mapbox.Mapboxsdk.Plugins.Annotation
{
	[global::Android.Runtime.Register ("mono/com/mapbox/mapboxsdk/plugins/annotation/OnSymbolClickListenerImplementor")]
	internal sealed class IOnSymbolClickListenerImplementor : global::Java.Lang.Object, IOnSymbolClickListener
	{
		private object sender;
		
		public IOnSymbolClickListenerImplementor(object sender)
			: base (JNIEnv.StartCreateInstance ("mono/com/mapbox/mapboxsdk/plugins/annotation/OnSymbolClickListenerImplementor", "()V"), JniHandleOwnership.TransferLocalRef)
		{
			JNIEnv.FinishCreateInstance (Handle, "()V");
			this.sender = sender;
		}
		
		public EventHandler<SymbolClickEventArgs> Handler;
		
		/// <summary>
		/// Returns false when no handler is attached. Otherwise the args start with Handled set to
		/// true, so the click counts as consumed unless a subscriber sets it to false.
		/// </summary>
		public bool OnAnnotationClick (Symbol symbol)
		{
			var handler = Handler;
			if (handler == null)
				return false;
			
			var args = new SymbolClickEventArgs (true, symbol);
			handler (sender, args);
			return args.Handled;
		}

		internal static bool __IsEmpty (IOnSymbolClickListenerImplementor value)
		{
			return value.Handler == null;
		}
	}
}
