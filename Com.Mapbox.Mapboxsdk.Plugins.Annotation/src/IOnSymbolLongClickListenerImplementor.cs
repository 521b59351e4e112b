/*
 * Bridges a Java symbol long-click callback to a .NET event handler. The constructor creates the
 * Java peer and keeps the sender, which every invocation passes on to Handler.
 */
using System;
using Android.Runtime;

namespace Com.Mapbox.Mapboxsdk.Plugins.Annotation
{
	[global::Android.Runtime.Register ("mono/com/mapbox/mapboxsdk/plugins/annotation/OnSymbolLongClickListenerImplementor")]
	internal sealed class IOnSymbolLongClickListenerImplementor : global::Java.Lang.Object, IOnSymbolLongClickListener
	{
		private object sender;
		
		public IOnSymbolLongClickListenerImplementor(object sender)
			: base (JNIEnv.StartCreateInstance ("mono/com/mapbox/mapboxsdk/plugins/annotation/OnSymbolLongClickListenerImplementor", "()V"), JniHandleOwnership.TransferLocalRef)
		{
			JNIEnv.FinishCreateInstance (Handle, "()V");
			this.sender = sender;
		}
		
		public EventHandler<SymbolLongClickEventArgs> Handler;
		
		public bool OnAnnotationLongClick (Symbol symbol)
		{
			// Copying the field to a local keeps the null check and the call on the same delegate,
			// even if Handler is reassigned in between.
			var handler = Handler;
			if (handler == null)
				return false;
			
			// Handled defaults to true, so a long click is reported as consumed unless a
			// subscriber clears the flag.
			var args = new SymbolLongClickEventArgs (true, symbol);
			handler (sender, args);
			return args.Handled;
		}

		internal static bool __IsEmpty (IOnSymbolLongClickListenerImplementor value)
		{
			return value.Handler == null;
		}
	}
}
