/*
 * Lets managed code call a Java circle long-click listener and lets Java call a managed one, in
 * the same way as the click wrapper but through onAnnotationLongClick. The constructor validates
 * the handle against the interface and keeps a global reference to the object's real class in
 * class_ref. OnAnnotationLongClick resolves its method ID from that class on first use, then calls
 * it through JNI and returns the boolean result. The reverse path builds one marshalling delegate
 * on first request and forwards Java's call to the managed method.
 */
using System;
using Android.Runtime;
using Com.Mapbox.Mapboxsdk.Plugins.Annotation;


namespace Com.Mapbox.Mapboxsdk.Plugins.Annotation {
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.mapbox.mapboxsdk.plugins.annotation']/interface[@name='OnCircleLongClickListener']"
	[Register ("com/mapbox/mapboxsdk/plugins/annotation/OnCircleLongClickListener", DoNotGenerateAcw=true)]
	internal class IOnCircleLongClickListenerInvoker : global::Java.Lang.Object, global::Com.Mapbox.Mapboxsdk.Plugins.Annotation.IOnCircleLongClickListener {

		/// <summary>
		/// Per-type peer data for the long-click interface name. It supplies the interface class
		/// for the instance check and the managed type for ThresholdType.
		/// </summary>
		static readonly global::Java.Interop.JniPeerMembers _members = new XAPeerMembers ("com/mapbox/mapboxsdk/plugins/annotation/OnCircleLongClickListener", typeof (IOnCircleLongClickListenerInvoker));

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
			// Backed by class_ref, so it holds the object's own class while the wrapper is live
			// and zero after Dispose.
			get { return class_ref; }
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		IntPtr class_ref;

		public static new IOnCircleLongClickListener GetObject (IntPtr handle, global::Android.Runtime.JniHandleOwnership transfer)
		{
			return global::Java.Lang.Object.GetObject<Com.Mapbox.Mapboxsdk.Plugins.Annotation.IOnCircleLongClickListener> (handle, transfer);
		}

		static IntPtr Validate (IntPtr handle)
		{
			// Called from the base constructor argument, so a wrong handle fails with
			// InvalidCastException before any peer is registered for it.
			if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
				throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
						JNIEnv.GetClassNameFromInstance (handle), "com.mapbox.mapboxsdk.plugins.annotation.OnCircleLongClickListener"));
			return handle;
		}

		protected override void Dispose (bool disposing)
		{
			// Release the global class reference once. The reset to zero turns any later Dispose
			// into a no-op for this field.
			if (this.class_ref != IntPtr.Zero)
				JNIEnv.DeleteGlobalRef (this.class_ref);
			this.class_ref = IntPtr.Zero;
			base.Dispose (disposing);
		}

		public IOnCircleLongClickListenerInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
		{
			// Only the global copy survives this constructor. The local reference is deleted right
			// after the copy is made.
			IntPtr local_ref = JNIEnv.GetObjectClass (Handle);
			this.class_ref = JNIEnv.NewGlobalRef (local_ref);
			JNIEnv.DeleteLocalRef (local_ref);
		}

		static Delegate cb_onAnnotationLongClick_Lcom_mapbox_mapboxsdk_plugins_annotation_Circle_;
#pragma warning disable 0169
		static Delegate GetOnAnnotationLongClick_Lcom_mapbox_mapboxsdk_plugins_annotation_Circle_Handler ()
		{
			// Built once on demand. The cast matches n_OnAnnotationLongClick's shape: three IntPtr
			// arguments and a bool result.
			if (cb_onAnnotationLongClick_Lcom_mapbox_mapboxsdk_plugins_annotation_Circle_ == null)
				cb_onAnnotationLongClick_Lcom_mapbox_mapboxsdk_plugins_annotation_Circle_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_Z) n_OnAnnotationLongClick_Lcom_mapbox_mapboxsdk_plugins_annotation_Circle_);
			return cb_onAnnotationLongClick_Lcom_mapbox_mapboxsdk_plugins_annotation_Circle_;
		}

		static bool n_OnAnnotationLongClick_Lcom_mapbox_mapboxsdk_plugins_annotation_Circle_ (IntPtr jnienv, IntPtr native__this, IntPtr native_circle)
		{
			// Wraps the borrowed this and circle references without owning them, and returns the
			// managed listener's answer to the Java caller as is.
			global::Com.Mapbox.Mapboxsdk.Plugins.Annotation.IOnCircleLongClickListener __this = global::Java.Lang.Object.GetObject<Com.Mapbox.Mapboxsdk.Plugins.Annotation.IOnCircleLongClickListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Com.Mapbox.Mapboxsdk.Plugins.Annotation.Circle circle = global::Java.Lang.Object.GetObject<Com.Mapbox.Mapboxsdk.Plugins.Annotation.Circle> (native_circle, JniHandleOwnership.DoNotTransfer);
			bool __ret = __this.OnAnnotationLongClick (circle);
			return __ret;
		}
#pragma warning restore 0169

		IntPtr id_onAnnotationLongClick_Lcom_mapbox_mapboxsdk_plugins_annotation_Circle_;
		public unsafe bool OnAnnotationLongClick (global::Com.Mapbox.Mapboxsdk.Plugins.Annotation.Circle circle)
		{
			// The ID is cached per instance after the first lookup against class_ref, with a
			// Circle-to-boolean descriptor.
			if (id_onAnnotationLongClick_Lcom_mapbox_mapboxsdk_plugins_annotation_Circle_ == IntPtr.Zero)
				id_onAnnotationLongClick_Lcom_mapbox_mapboxsdk_plugins_annotation_Circle_ = JNIEnv.GetMethodID (class_ref, "onAnnotationLongClick", "(Lcom/mapbox/mapboxsdk/plugins/annotation/Circle;)Z");
			JValue* __args = stackalloc JValue [1];
			// A null circle is sent as a null Java reference. CallBooleanMethod fits the Z result
			// in the descriptor.
			__args [0] = new JValue (circle == null ? IntPtr.Zero : ((global::Java.Lang.Object) circle).Handle);
			var __rm = JNIEnv.CallBooleanMethod  (((global::Java.Lang.Object) this).Handle, id_onAnnotationLongClick_Lcom_mapbox_mapboxsdk_plugins_annotation_Circle_, __args);
			return __rm;
		}

	}
}
