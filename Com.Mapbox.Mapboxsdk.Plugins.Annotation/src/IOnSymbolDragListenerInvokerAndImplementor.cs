/*
 * Provides two bridges for the Java symbol drag listener. IOnSymbolDragListenerInvoker wraps a
 * Java object that already exists. It checks the handle's type and keeps a global reference to the
 * object's class. Each managed call goes through JNI using a method ID cached per instance. Its
 * static n_ methods route calls from Java back to the managed listener behind the Java object.
 * IOnSymbolDragListenerImplementor goes the other way: it creates a Java peer whose callbacks
 * raise managed events with a stored sender.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Mapbox.Mapboxsdk.Plugins.Annotation
{
	/// <summary>
	/// DoNotGenerateAcw keeps a Java callable wrapper from being generated for this type, since it
	/// only wraps Java objects that already exist.
	/// </summary>
	[global::Android.Runtime.Register ("com/mapbox/mapboxsdk/plugins/annotation/OnSymbolDragListener", DoNotGenerateAcw=true)]
	internal class IOnSymbolDragListenerInvoker : global::Java.Lang.Object, IOnSymbolDragListener {
		/// <summary>
		/// Peer members are keyed by the Java interface name; java_class_ref resolves to that
		/// interface's class and is used only by Validate.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/mapbox/mapboxsdk/plugins/annotation/OnSymbolDragListener", typeof (IOnSymbolDragListenerInvoker));

		static IntPtr java_class_ref {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override IntPtr ThresholdClass {
			// Uses the concrete class of the wrapped instance, captured in the constructor, rather
			// than the interface class held by _members.
			get { return class_ref; }
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Global reference to the wrapped object's class, created in the constructor and deleted
		/// in Dispose; every method ID below is looked up against it.
		/// </summary>
		IntPtr class_ref;

		/// <summary>
		/// Resolves the handle through the runtime's GetObject as the listener interface; `new`
		/// hides the base method so callers get that interface type.
		/// </summary>
		public static new Com.Mapbox.Mapboxsdk.Plugins.Annotation.IOnSymbolDragListener GetObject (IntPtr handle, JniHandleOwnership transfer)
		{
			return global::Java.Lang.Object.GetObject<Com.Mapbox.Mapboxsdk.Plugins.Annotation.IOnSymbolDragListener> (handle, transfer);
		}

		/// <summary>
		/// Runs before the base constructor, so a handle whose object does not implement the Java
		/// listener throws InvalidCastException naming its actual class, and no wrapper is built.
		/// </summary>
		static IntPtr Validate (IntPtr handle)
		{
			if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
				throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
				                                               JNIEnv.GetClassNameFromInstance (handle), "com.mapbox.mapboxsdk.plugins.annotation.OnSymbolDragListener"));
			return handle;
		}

		/// <summary>
		/// Deletes the class reference only if set and then zeroes it, so a repeated Dispose does
		/// not delete it twice; base cleanup runs last.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			if (this.class_ref != IntPtr.Zero)
				JNIEnv.DeleteGlobalRef (this.class_ref);
			this.class_ref = IntPtr.Zero;
			base.Dispose (disposing);
		}

		/// <summary>
		/// GetObjectClass yields a local reference, which is promoted to a global one so it stays
		/// valid after this JNI frame; the local one is then freed.
		/// </summary>
		public IOnSymbolDragListenerInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
		{
			IntPtr local_ref = JNIEnv.GetObjectClass (Handle);
			this.class_ref = JNIEnv.NewGlobalRef (local_ref);
			JNIEnv.DeleteLocalRef (local_ref);
		}
		/// <summary>
		/// Delegate for the Java-to-managed drag callback, created on first request and reused
		/// afterwards.
		/// </summary>
		static Delegate cb_onAnnotationDrag_Lcom_mapbox_mapboxsdk_plugins_annotation_Symbol_;
#pragma warning disable 0169
		/// <summary>
		/// Reached through the connector string on IOnSymbolDragListener.OnAnnotationDrag; wraps
		/// n_OnAnnotationDrag once with JNINativeWrapper and returns the cached delegate after
		/// that.
		/// </summary>
		static Delegate GetOnAnnotationDrag_Lcom_mapbox_mapboxsdk_plugins_annotation_Symbol_Handler ()
		{
			if (cb_onAnnotationDrag_Lcom_mapbox_mapboxsdk_plugins_annotation_Symbol_ == null)
				cb_onAnnotationDrag_Lcom_mapbox_mapboxsdk_plugins_annotation_Symbol_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_OnAnnotationDrag_Lcom_mapbox_mapboxsdk_plugins_annotation_Symbol_);
			return cb_onAnnotationDrag_Lcom_mapbox_mapboxsdk_plugins_annotation_Symbol_;
		}

		/// <summary>
		/// Both incoming handles are borrowed (DoNotTransfer), so no JNI reference is released
		/// here; the receiver resolves to its managed listener, which gets the wrapped Symbol.
		/// </summary>
		static void n_OnAnnotationDrag_Lcom_mapbox_mapboxsdk_plugins_annotation_Symbol_ (IntPtr jnienv, IntPtr native__this, IntPtr native_symbol)
		{
			global::Com.Mapbox.Mapboxsdk.Plugins.Annotation.IOnSymbolDragListener __this = global::Java.Lang.Object.GetObject<Com.Mapbox.Mapboxsdk.Plugins.Annotation.IOnSymbolDragListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Com.Mapbox.Mapboxsdk.Plugins.Annotation.Symbol symbol = global::Java.Lang.Object.GetObject<global::Com.Mapbox.Mapboxsdk.Plugins.Annotation.Symbol> (native_symbol, JniHandleOwnership.DoNotTransfer);
			__this.OnAnnotationDrag (symbol);
		}
#pragma warning restore 0169

		/// <summary>
		/// Per-instance method ID, looked up lazily against class_ref; IntPtr.Zero means it has not
		/// been resolved yet.
		/// </summary>
		IntPtr id_onAnnotationDrag_Lcom_mapbox_mapboxsdk_plugins_annotation_Symbol_;
		/// <summary>
		/// A null symbol is passed to Java as a null reference, otherwise its handle; the single
		/// argument slot is stack-allocated and lives only for this call.
		/// </summary>
		public unsafe void OnAnnotationDrag (global::Com.Mapbox.Mapboxsdk.Plugins.Annotation.Symbol symbol)
		{
			if (id_onAnnotationDrag_Lcom_mapbox_mapboxsdk_plugins_annotation_Symbol_ == IntPtr.Zero)
				id_onAnnotationDrag_Lcom_mapbox_mapboxsdk_plugins_annotation_Symbol_ = JNIEnv.GetMethodID (class_ref, "onAnnotationDrag", "(Lcom/mapbox/mapboxsdk/plugins/annotation/Symbol;)V");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (symbol == null ? IntPtr.Zero : ((global::Java.Lang.Object) symbol).Handle);
			JNIEnv.CallVoidMethod  (Handle, id_onAnnotationDrag_Lcom_mapbox_mapboxsdk_plugins_annotation_Symbol_, __args);
		}
		/// <summary>
		/// Same lazy caching as the drag callback, bound to the drag-finished handler.
		/// </summary>
		static Delegate cb_onAnnotationDragFinished_Lcom_mapbox_mapboxsdk_plugins_annotation_Symbol_;
#pragma warning disable 0169
		static Delegate GetOnAnnotationDragFinished_Lcom_mapbox_mapboxsdk_plugins_annotation_Symbol_Handler ()
		{
			if (cb_onAnnotationDragFinished_Lcom_mapbox_mapboxsdk_plugins_annotation_Symbol_ == null)
				cb_onAnnotationDragFinished_Lcom_mapbox_mapboxsdk_plugins_annotation_Symbol_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_OnAnnotationDragFinished_Lcom_mapbox_mapboxsdk_plugins_annotation_Symbol_);
			return cb_onAnnotationDragFinished_Lcom_mapbox_mapboxsdk_plugins_annotation_Symbol_;
		}

		/// <summary>
		/// Same borrowed-handle forwarding as n_OnAnnotationDrag, calling OnAnnotationDragFinished.
		/// </summary>
		static void n_OnAnnotationDragFinished_Lcom_mapbox_mapboxsdk_plugins_annotation_Symbol_ (IntPtr jnienv, IntPtr native__this, IntPtr native_symbol)
		{
			global::Com.Mapbox.Mapboxsdk.Plugins.Annotation.IOnSymbolDragListener __this = global::Java.Lang.Object.GetObject<Com.Mapbox.Mapboxsdk.Plugins.Annotation.IOnSymbolDragListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Com.Mapbox.Mapboxsdk.Plugins.Annotation.Symbol symbol = global::Java.Lang.Object.GetObject<global::Com.Mapbox.Mapboxsdk.Plugins.Annotation.Symbol> (native_symbol, JniHandleOwnership.DoNotTransfer);
			__this.OnAnnotationDragFinished (symbol);
		}
#pragma warning restore 0169

		IntPtr id_onAnnotationDragFinished_Lcom_mapbox_mapboxsdk_plugins_annotation_Symbol_;
		/// <summary>
		/// Resolves onAnnotationDragFinished once, then calls it with the symbol handle, or with a
		/// null reference when symbol is null.
		/// </summary>
		public unsafe void OnAnnotationDragFinished (global::Com.Mapbox.Mapboxsdk.Plugins.Annotation.Symbol symbol)
		{
			if (id_onAnnotationDragFinished_Lcom_mapbox_mapboxsdk_plugins_annotation_Symbol_ == IntPtr.Zero)
				id_onAnnotationDragFinished_Lcom_mapbox_mapboxsdk_plugins_annotation_Symbol_ = JNIEnv.GetMethodID (class_ref, "onAnnotationDragFinished", "(Lcom/mapbox/mapboxsdk/plugins/annotation/Symbol;)V");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (symbol == null ? IntPtr.Zero : ((global::Java.Lang.Object) symbol).Handle);
			JNIEnv.CallVoidMethod  (Handle, id_onAnnotationDragFinished_Lcom_mapbox_mapboxsdk_plugins_annotation_Symbol_, __args);
		}
		/// <summary>
		/// Same lazy caching as the drag callback, bound to the drag-started handler.
		/// </summary>
		static Delegate cb_onAnnotationDragStarted_Lcom_mapbox_mapboxsdk_plugins_annotation_Symbol_;
#pragma warning disable 0169
		static Delegate GetOnAnnotationDragStarted_Lcom_mapbox_mapboxsdk_plugins_annotation_Symbol_Handler ()
		{
			if (cb_onAnnotationDragStarted_Lcom_mapbox_mapboxsdk_plugins_annotation_Symbol_ == null)
				cb_onAnnotationDragStarted_Lcom_mapbox_mapboxsdk_plugins_annotation_Symbol_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_OnAnnotationDragStarted_Lcom_mapbox_mapboxsdk_plugins_annotation_Symbol_);
			return cb_onAnnotationDragStarted_Lcom_mapbox_mapboxsdk_plugins_annotation_Symbol_;
		}

		/// <summary>
		/// Same borrowed-handle forwarding, calling OnAnnotationDragStarted on the managed
		/// listener.
		/// </summary>
		static void n_OnAnnotationDragStarted_Lcom_mapbox_mapboxsdk_plugins_annotation_Symbol_ (IntPtr jnienv, IntPtr native__this, IntPtr native_symbol)
		{
			global::Com.Mapbox.Mapboxsdk.Plugins.Annotation.IOnSymbolDragListener __this = global::Java.Lang.Object.GetObject<Com.Mapbox.Mapboxsdk.Plugins.Annotation.IOnSymbolDragListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Com.Mapbox.Mapboxsdk.Plugins.Annotation.Symbol symbol = global::Java.Lang.Object.GetObject<global::Com.Mapbox.Mapboxsdk.Plugins.Annotation.Symbol> (native_symbol, JniHandleOwnership.DoNotTransfer);
			__this.OnAnnotationDragStarted (symbol);
		}
#pragma warning restore 0169

		IntPtr id_onAnnotationDragStarted_Lcom_mapbox_mapboxsdk_plugins_annotation_Symbol_;
		/// <summary>
		/// Resolves onAnnotationDragStarted once, then calls it with the symbol handle, or with a
		/// null reference when symbol is null.
		/// </summary>
		public unsafe void OnAnnotationDragStarted (global::Com.Mapbox.Mapboxsdk.Plugins.Annotation.Symbol symbol)
		{
			if (id_onAnnotationDragStarted_Lcom_mapbox_mapboxsdk_plugins_annotation_Symbol_ == IntPtr.Zero)
				id_onAnnotationDragStarted_Lcom_mapbox_mapboxsdk_plugins_annotation_Symbol_ = JNIEnv.GetMethodID (class_ref, "onAnnotationDragStarted", "(Lcom/mapbox/mapboxsdk/plugins/annotation/Symbol;)V");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (symbol == null ? IntPtr.Zero : ((global::Java.Lang.Object) symbol).Handle);
			JNIEnv.CallVoidMethod  (Handle, id_onAnnotationDragStarted_Lcom_mapbox_mapboxsdk_plugins_annotation_Symbol_, __args);
		}

	}

	/// <summary>
	/// Java peer registered under its own Java class name. Managed code creates it to give Java a
	/// listener whose three callbacks raise managed events.
	/// </summary>
	[global::Android.Runtime.Register ("mono/com/mapbox/mapboxsdk/plugins/annotation/OnSymbolDragListenerImplementor")]
	internal sealed class IOnSymbolDragListenerImplementor : global::Java.Lang.Object, IOnSymbolDragListener {

		object sender;

		/// <summary>
		/// Java instance creation is split into start and finish calls around the base constructor;
		/// the local reference from the start call is handed to the base with TransferLocalRef.
		/// </summary>
		public IOnSymbolDragListenerImplementor (object sender)
			: base (JNIEnv.StartCreateInstance ("mono/com/mapbox/mapboxsdk/plugins/annotation/OnSymbolDragListenerImplementor", "()V"), JniHandleOwnership.TransferLocalRef)
		{
			JNIEnv.FinishCreateInstance (Handle, "()V");
			this.sender = sender;
		}

		public System.EventHandler<AnnotationDragEventArgs> OnAnnotationDragHandler;
		/// <summary>
		/// Copies the handler to a local before checking it, so an unsubscribe racing this call
		/// cannot null it between check and invocation.
		/// </summary>
		public void OnAnnotationDrag (Symbol symbol)
		{
			EventHandler<AnnotationDragEventArgs> __h = OnAnnotationDragHandler;
			if (__h != null)
				__h (sender, new AnnotationDragEventArgs (symbol));
		}

		public System.EventHandler<AnnotationDragFinishedEventArgs> OnAnnotationDragFinishedHandler;
		/// <summary>
		/// Raises only the drag-finished handler; nothing happens when it is null.
		/// </summary>
		public void OnAnnotationDragFinished (Symbol symbol)
		{
			EventHandler<AnnotationDragFinishedEventArgs> __h = OnAnnotationDragFinishedHandler;
			if (__h != null)
				__h (sender, new AnnotationDragFinishedEventArgs (symbol));
		}

		public System.EventHandler<AnnotationDragStartedEventArgs> OnAnnotationDragStartedHandler;
		/// <summary>
		/// Raises only the drag-started handler; nothing happens when it is null.
		/// </summary>
		public void OnAnnotationDragStarted (Symbol symbol)
		{
			EventHandler<AnnotationDragStartedEventArgs> __h = OnAnnotationDragStartedHandler;
			if (__h != null)
				__h (sender, new AnnotationDragStartedEventArgs (symbol));
		}
		/// <summary>
		/// Empty only when all three handler fields are null.
		/// </summary>
		internal static bool __IsEmpty (IOnSymbolDragListenerImplementor value)
		{
			return value.OnAnnotationDragHandler == null && value.OnAnnotationDragFinishedHandler == null && value.OnAnnotationDragStartedHandler == null;
		}
	}
}
