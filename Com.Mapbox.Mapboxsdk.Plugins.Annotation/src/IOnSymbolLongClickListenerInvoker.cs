/*
 * Wraps a Java object that implements the symbol long-click listener so managed code can call it,
 * and routes Java calls on such objects back to their managed implementation. The constructor
 * checks the handle's type and holds the object's class in a global reference that Dispose
 * releases. OnAnnotationLongClick looks up the Java method once per instance and returns its
 * boolean. The static n_ method does the reverse and hands the managed result back to Java.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Mapbox.Mapboxsdk.Plugins.Annotation
{
	[global::Android.Runtime.Register ("com/mapbox/mapboxsdk/plugins/annotation/OnSymbolLongClickListener", DoNotGenerateAcw=true)]
	internal class IOnSymbolLongClickListenerInvoker : global::Java.Lang.Object, IOnSymbolLongClickListener {
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/mapbox/mapboxsdk/plugins/annotation/OnSymbolLongClickListener", typeof (IOnSymbolLongClickListenerInvoker));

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
			get { return class_ref; }
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Global class reference owned by this instance; method lookups and ThresholdClass depend
		/// on it until Dispose zeroes it.
		/// </summary>
		IntPtr class_ref;

		public static new Com.Mapbox.Mapboxsdk.Plugins.Annotation.IOnSymbolLongClickListener GetObject (IntPtr handle, JniHandleOwnership transfer)
		{
			return global::Java.Lang.Object.GetObject<Com.Mapbox.Mapboxsdk.Plugins.Annotation.IOnSymbolLongClickListener> (handle, transfer);
		}

		/// <summary>
		/// Called inside the base constructor argument, so a handle whose object does not implement
		/// the Java listener throws InvalidCastException before any wrapper state exists.
		/// </summary>
		static IntPtr Validate (IntPtr handle)
		{
			if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
				throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
				                                               JNIEnv.GetClassNameFromInstance (handle), "com.mapbox.mapboxsdk.plugins.annotation.OnSymbolLongClickListener"));
			return handle;
		}

		/// <summary>
		/// Releases the class reference at most once, because it is zeroed after deletion; base
		/// disposal runs afterwards.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			if (this.class_ref != IntPtr.Zero)
				JNIEnv.DeleteGlobalRef (this.class_ref);
			this.class_ref = IntPtr.Zero;
			base.Dispose (disposing);
		}

		/// <summary>
		/// The local class reference from GetObjectClass becomes a global one that outlives this
		/// call, and the local one is freed straight away.
		/// </summary>
		public IOnSymbolLongClickListenerInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
		{
			IntPtr local_ref = JNIEnv.GetObjectClass (Handle);
			this.class_ref = JNIEnv.NewGlobalRef (local_ref);
			JNIEnv.DeleteLocalRef (local_ref);
		}
		static Delegate cb_onAnnotationLongClick_Lcom_mapbox_mapboxsdk_plugins_annotation_Symbol_;
#pragma warning disable 0169
		/// <summary>
		/// Creates the native callback delegate on first request and returns the cached one after
		/// that; the interface's connector string names this method.
		/// </summary>
		static Delegate GetOnAnnotationLongClick_Lcom_mapbox_mapboxsdk_plugins_annotation_Symbol_Handler ()
		{
			if (cb_onAnnotationLongClick_Lcom_mapbox_mapboxsdk_plugins_annotation_Symbol_ == null)
				cb_onAnnotationLongClick_Lcom_mapbox_mapboxsdk_plugins_annotation_Symbol_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_Z) n_OnAnnotationLongClick_Lcom_mapbox_mapboxsdk_plugins_annotation_Symbol_);
			return cb_onAnnotationLongClick_Lcom_mapbox_mapboxsdk_plugins_annotation_Symbol_;
		}

		/// <summary>
		/// Both handles are borrowed, so neither is released here. The managed listener's boolean
		/// goes back unchanged as the Java result.
		/// </summary>
		static bool n_OnAnnotationLongClick_Lcom_mapbox_mapboxsdk_plugins_annotation_Symbol_ (IntPtr jnienv, IntPtr native__this, IntPtr native_symbol)
		{
			global::Com.Mapbox.Mapboxsdk.Plugins.Annotation.IOnSymbolLongClickListener __this = global::Java.Lang.Object.GetObject<Com.Mapbox.Mapboxsdk.Plugins.Annotation.IOnSymbolLongClickListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Com.Mapbox.Mapboxsdk.Plugins.Annotation.Symbol symbol = global::Java.Lang.Object.GetObject<global::Com.Mapbox.Mapboxsdk.Plugins.Annotation.Symbol> (native_symbol, JniHandleOwnership.DoNotTransfer);
			bool __ret = __this.OnAnnotationLongClick (symbol);
			return __ret;
		}
#pragma warning restore 0169

		IntPtr id_onAnnotationLongClick_Lcom_mapbox_mapboxsdk_plugins_annotation_Symbol_;
		/// <summary>
		/// A null symbol becomes a null Java reference. The method ID is resolved only on the first
		/// call and reused afterwards.
		/// </summary>
		public unsafe bool OnAnnotationLongClick (global::Com.Mapbox.Mapboxsdk.Plugins.Annotation.Symbol symbol)
		{
			if (id_onAnnotationLongClick_Lcom_mapbox_mapboxsdk_plugins_annotation_Symbol_ == IntPtr.Zero)
				id_onAnnotationLongClick_Lcom_mapbox_mapboxsdk_plugins_annotation_Symbol_ = JNIEnv.GetMethodID (class_ref, "onAnnotationLongClick", "(Lcom/mapbox/mapboxsdk/plugins/annotation/Symbol;)Z");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (symbol == null ? IntPtr.Zero : ((global::Java.Lang.Object) symbol).Handle);
			return JNIEnv.CallBooleanMethod  (Handle, id_onAnnotationLongClick_Lcom_mapbox_mapboxsdk_plugins_annotation_Symbol_, __args);
		}

	}
}
