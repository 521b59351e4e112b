/*
 * Lets managed code call a Java object that implements the circle click listener interface, and
 * lets Java call a managed implementation of it. The constructor checks the handle against the
 * interface class, then keeps a global reference to the object's own class in class_ref.
 * OnAnnotationClick looks up the Java method ID on that class once and calls it through JNI. Calls
 * from Java go through one cached marshalling delegate that turns the handles into managed objects
 * and forwards them to the managed OnAnnotationClick.
 */
using System;
using Android.Runtime;
using Com.Mapbox.Mapboxsdk.Plugins.Annotation;


namespace Com.Mapbox.Mapboxsdk.Plugins.Annotation {
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.mapbox.mapboxsdk.plugins.annotation']/interface[@name='OnCircleClickListener']"
	[Register ("com/mapbox/mapboxsdk/plugins/annotation/OnCircleClickListener", DoNotGenerateAcw=true)]
	internal class IOnCircleClickListenerInvoker : global::Java.Lang.Object, global::Com.Mapbox.Mapboxsdk.Plugins.Annotation.IOnCircleClickListener {

		/// <summary>
		/// Built once per type from the Java interface name. java_class_ref reads the interface
		/// class from it for Validate, and ThresholdType reads the managed type from it.
		/// </summary>
		static readonly global::Java.Interop.JniPeerMembers _members = new XAPeerMembers ("com/mapbox/mapboxsdk/plugins/annotation/OnCircleClickListener", typeof (IOnCircleClickListenerInvoker));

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
			// Returns the wrapped object's own class rather than the interface class, so it reads
			// IntPtr.Zero once Dispose has run.
			get { return class_ref; }
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		IntPtr class_ref;

		public static new IOnCircleClickListener GetObject (IntPtr handle, global::Android.Runtime.JniHandleOwnership transfer)
		{
			return global::Java.Lang.Object.GetObject<Com.Mapbox.Mapboxsdk.Plugins.Annotation.IOnCircleClickListener> (handle, transfer);
		}

		/// <summary>
		/// Runs inside the base constructor call, before the base class takes the handle. A handle
		/// whose object does not implement the interface throws InvalidCastException naming its
		/// real Java class, and no wrapper is built.
		/// </summary>
		static IntPtr Validate (IntPtr handle)
		{
			if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
				throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
						JNIEnv.GetClassNameFromInstance (handle), "com.mapbox.mapboxsdk.plugins.annotation.OnCircleClickListener"));
			return handle;
		}

		protected override void Dispose (bool disposing)
		{
			// Because class_ref is zeroed after the delete, a second Dispose skips DeleteGlobalRef
			// instead of freeing the same global reference twice.
			if (this.class_ref != IntPtr.Zero)
				JNIEnv.DeleteGlobalRef (this.class_ref);
			this.class_ref = IntPtr.Zero;
			base.Dispose (disposing);
		}

		public IOnCircleClickListenerInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
		{
			// A local reference is valid only for the current JNI call, so it is promoted to a
			// global one for class_ref and the local is released at once.
			IntPtr local_ref = JNIEnv.GetObjectClass (Handle);
			this.class_ref = JNIEnv.NewGlobalRef (local_ref);
			JNIEnv.DeleteLocalRef (local_ref);
		}

		static Delegate cb_onAnnotationClick_Lcom_mapbox_mapboxsdk_plugins_annotation_Circle_;
#pragma warning disable 0169
		static Delegate GetOnAnnotationClick_Lcom_mapbox_mapboxsdk_plugins_annotation_Circle_Handler ()
		{
			// Built on the first request and then reused. The cast picks a delegate type that fits
			// n_OnAnnotationClick: three IntPtr parameters and a bool result.
			if (cb_onAnnotationClick_Lcom_mapbox_mapboxsdk_plugins_annotation_Circle_ == null)
				cb_onAnnotationClick_Lcom_mapbox_mapboxsdk_plugins_annotation_Circle_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_Z) n_OnAnnotationClick_Lcom_mapbox_mapboxsdk_plugins_annotation_Circle_);
			return cb_onAnnotationClick_Lcom_mapbox_mapboxsdk_plugins_annotation_Circle_;
		}

		static bool n_OnAnnotationClick_Lcom_mapbox_mapboxsdk_plugins_annotation_Circle_ (IntPtr jnienv, IntPtr native__this, IntPtr native_circle)
		{
			// Both references are borrowed from Java, hence DoNotTransfer: the wrappers neither
			// own nor free them. The managed listener's bool goes back to Java unchanged.
			global::Com.Mapbox.Mapboxsdk.Plugins.Annotation.IOnCircleClickListener __this = global::Java.Lang.Object.GetObject<Com.Mapbox.Mapboxsdk.Plugins.Annotation.IOnCircleClickListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Com.Mapbox.Mapboxsdk.Plugins.Annotation.Circle circle = global::Java.Lang.Object.GetObject<Com.Mapbox.Mapboxsdk.Plugins.Annotation.Circle> (native_circle, JniHandleOwnership.DoNotTransfer);
			bool __ret = __this.OnAnnotationClick (circle);
			return __ret;
		}
#pragma warning restore 0169

		IntPtr id_onAnnotationClick_Lcom_mapbox_mapboxsdk_plugins_annotation_Circle_;
		public unsafe bool OnAnnotationClick (global::Com.Mapbox.Mapboxsdk.Plugins.Annotation.Circle circle)
		{
			// Zero means the ID has not been looked up yet. It is resolved against class_ref, this
			// object's own class, and reused on later calls.
			if (id_onAnnotationClick_Lcom_mapbox_mapboxsdk_plugins_annotation_Circle_ == IntPtr.Zero)
				id_onAnnotationClick_Lcom_mapbox_mapboxsdk_plugins_annotation_Circle_ = JNIEnv.GetMethodID (class_ref, "onAnnotationClick", "(Lcom/mapbox/mapboxsdk/plugins/annotation/Circle;)Z");
			JValue* __args = stackalloc JValue [1];
			// A null circle becomes a null Java reference instead of an exception. The descriptor
			// (L...Circle;)Z means one Circle argument and a boolean result, which matches
			// CallBooleanMethod.
			__args [0] = new JValue (circle == null ? IntPtr.Zero : ((global::Java.Lang.Object) circle).Handle);
			var __rm = JNIEnv.CallBooleanMethod  (((global::Java.Lang.Object) this).Handle, id_onAnnotationClick_Lcom_mapbox_mapboxsdk_plugins_annotation_Circle_, __args);
			return __rm;
		}

	}
}
