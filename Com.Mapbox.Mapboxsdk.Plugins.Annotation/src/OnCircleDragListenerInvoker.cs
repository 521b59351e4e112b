/*
 * Bridges the circle drag listener interface between Java and managed code for its three
 * callbacks: drag started, drag and drag finished. Construction validates the handle against the
 * interface, then caches a global reference to the object's real class in class_ref. Each managed
 * callback lazily resolves and caches its own Java method ID from that class and invokes it as a
 * void JNI call. Each Java-to-managed path has its own static delegate, built on first request,
 * that wraps the two handles and forwards to the matching managed method. Dispose releases
 * class_ref, after which method ID lookups have no class to use.
 */
using System;
using Android.Runtime;
using Com.Mapbox.Mapboxsdk.Plugins.Annotation;


namespace Com.Mapbox.Mapboxsdk.Plugins.Annotation {
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.mapbox.mapboxsdk.plugins.annotation']/interface[@name='OnCircleDragListener']"
	[Register ("com/mapbox/mapboxsdk/plugins/annotation/OnCircleDragListener", DoNotGenerateAcw=true)]
	internal class IOnCircleDragListenerInvoker : global::Java.Lang.Object, global::Com.Mapbox.Mapboxsdk.Plugins.Annotation.IOnCircleDragListener {

		/// <summary>
		/// Shared by all instances of this wrapper and keyed on the Java interface name, not on any
		/// concrete class.
		/// </summary>
		static readonly global::Java.Interop.JniPeerMembers _members = new XAPeerMembers ("com/mapbox/mapboxsdk/plugins/annotation/OnCircleDragListener", typeof (IOnCircleDragListenerInvoker));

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
			// Gives the base class the concrete Java class cached in the constructor. It becomes
			// IntPtr.Zero after Dispose.
			get { return class_ref; }
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Global reference owned by this instance: created in the constructor, deleted and zeroed
		/// in Dispose. All three method ID lookups read it.
		/// </summary>
		IntPtr class_ref;

		public static new IOnCircleDragListener GetObject (IntPtr handle, global::Android.Runtime.JniHandleOwnership transfer)
		{
			return global::Java.Lang.Object.GetObject<Com.Mapbox.Mapboxsdk.Plugins.Annotation.IOnCircleDragListener> (handle, transfer);
		}

		/// <summary>
		/// Checked before the base constructor stores the handle. A mismatch throws
		/// InvalidCastException carrying both the actual Java class name and the expected interface
		/// name.
		/// </summary>
		static IntPtr Validate (IntPtr handle)
		{
			if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
				throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
						JNIEnv.GetClassNameFromInstance (handle), "com.mapbox.mapboxsdk.plugins.annotation.OnCircleDragListener"));
			return handle;
		}

		protected override void Dispose (bool disposing)
		{
			// The zero check together with the reset below lets Dispose run more than once without
			// deleting the global reference again.
			if (this.class_ref != IntPtr.Zero)
				JNIEnv.DeleteGlobalRef (this.class_ref);
			this.class_ref = IntPtr.Zero;
			base.Dispose (disposing);
		}

		public IOnCircleDragListenerInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
		{
			// The local class reference from GetObjectClass is copied to a global reference that
			// outlives this call, then the local is freed so local references do not pile up.
			IntPtr local_ref = JNIEnv.GetObjectClass (Handle);
			this.class_ref = JNIEnv.NewGlobalRef (local_ref);
			JNIEnv.DeleteLocalRef (local_ref);
		}

		static Delegate cb_onAnnotationDrag_Lcom_mapbox_mapboxsdk_plugins_annotation_Circle_;
#pragma warning disable 0169
		/// <summary>
		/// Creates the delegate once and hands back the same one afterwards. The void delegate type
		/// matches a handler that takes three IntPtr values and returns nothing.
		/// </summary>
		static Delegate GetOnAnnotationDrag_Lcom_mapbox_mapboxsdk_plugins_annotation_Circle_Handler ()
		{
			if (cb_onAnnotationDrag_Lcom_mapbox_mapboxsdk_plugins_annotation_Circle_ == null)
				cb_onAnnotationDrag_Lcom_mapbox_mapboxsdk_plugins_annotation_Circle_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_OnAnnotationDrag_Lcom_mapbox_mapboxsdk_plugins_annotation_Circle_);
			return cb_onAnnotationDrag_Lcom_mapbox_mapboxsdk_plugins_annotation_Circle_;
		}

		static void n_OnAnnotationDrag_Lcom_mapbox_mapboxsdk_plugins_annotation_Circle_ (IntPtr jnienv, IntPtr native__this, IntPtr native_circle)
		{
			// The handles are not owned by this code, so DoNotTransfer leaves their lifetime with
			// the Java caller. A null native_circle arrives as a null circle.
			global::Com.Mapbox.Mapboxsdk.Plugins.Annotation.IOnCircleDragListener __this = global::Java.Lang.Object.GetObject<Com.Mapbox.Mapboxsdk.Plugins.Annotation.IOnCircleDragListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Com.Mapbox.Mapboxsdk.Plugins.Annotation.Circle circle = global::Java.Lang.Object.GetObject<Com.Mapbox.Mapboxsdk.Plugins.Annotation.Circle> (native_circle, JniHandleOwnership.DoNotTransfer);
			__this.OnAnnotationDrag (circle);
		}
#pragma warning restore 0169

		IntPtr id_onAnnotationDrag_Lcom_mapbox_mapboxsdk_plugins_annotation_Circle_;
		public unsafe void OnAnnotationDrag (global::Com.Mapbox.Mapboxsdk.Plugins.Annotation.Circle circle)
		{
			// Each callback has a separate ID field, so resolving this one does not resolve the
			// other two; an ID stays zero until its own first call.
			if (id_onAnnotationDrag_Lcom_mapbox_mapboxsdk_plugins_annotation_Circle_ == IntPtr.Zero)
				id_onAnnotationDrag_Lcom_mapbox_mapboxsdk_plugins_annotation_Circle_ = JNIEnv.GetMethodID (class_ref, "onAnnotationDrag", "(Lcom/mapbox/mapboxsdk/plugins/annotation/Circle;)V");
			JValue* __args = stackalloc JValue [1];
			// A null circle is passed to Java as a null reference. The descriptor ends in V for a
			// void result, which is why CallVoidMethod is used.
			__args [0] = new JValue (circle == null ? IntPtr.Zero : ((global::Java.Lang.Object) circle).Handle);
			JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_onAnnotationDrag_Lcom_mapbox_mapboxsdk_plugins_annotation_Circle_, __args);
		}

		static Delegate cb_onAnnotationDragFinished_Lcom_mapbox_mapboxsdk_plugins_annotation_Circle_;
#pragma warning disable 0169
		static Delegate GetOnAnnotationDragFinished_Lcom_mapbox_mapboxsdk_plugins_annotation_Circle_Handler ()
		{
			// Same lazy pattern as the drag handler, but bound to n_OnAnnotationDragFinished, so
			// Java's onAnnotationDragFinished reaches the managed method of that name.
			if (cb_onAnnotationDragFinished_Lcom_mapbox_mapboxsdk_plugins_annotation_Circle_ == null)
				cb_onAnnotationDragFinished_Lcom_mapbox_mapboxsdk_plugins_annotation_Circle_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_OnAnnotationDragFinished_Lcom_mapbox_mapboxsdk_plugins_annotation_Circle_);
			return cb_onAnnotationDragFinished_Lcom_mapbox_mapboxsdk_plugins_annotation_Circle_;
		}

		static void n_OnAnnotationDragFinished_Lcom_mapbox_mapboxsdk_plugins_annotation_Circle_ (IntPtr jnienv, IntPtr native__this, IntPtr native_circle)
		{
			// Wraps this and the circle without taking ownership, then forwards the end of the
			// drag to the managed listener. Nothing is returned to Java.
			global::Com.Mapbox.Mapboxsdk.Plugins.Annotation.IOnCircleDragListener __this = global::Java.Lang.Object.GetObject<Com.Mapbox.Mapboxsdk.Plugins.Annotation.IOnCircleDragListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Com.Mapbox.Mapboxsdk.Plugins.Annotation.Circle circle = global::Java.Lang.Object.GetObject<Com.Mapbox.Mapboxsdk.Plugins.Annotation.Circle> (native_circle, JniHandleOwnership.DoNotTransfer);
			__this.OnAnnotationDragFinished (circle);
		}
#pragma warning restore 0169

		IntPtr id_onAnnotationDragFinished_Lcom_mapbox_mapboxsdk_plugins_annotation_Circle_;
		public unsafe void OnAnnotationDragFinished (global::Com.Mapbox.Mapboxsdk.Plugins.Annotation.Circle circle)
		{
			// Resolved on first use from class_ref. After Dispose, class_ref is zero, so a first
			// lookup at that point has no class to search.
			if (id_onAnnotationDragFinished_Lcom_mapbox_mapboxsdk_plugins_annotation_Circle_ == IntPtr.Zero)
				id_onAnnotationDragFinished_Lcom_mapbox_mapboxsdk_plugins_annotation_Circle_ = JNIEnv.GetMethodID (class_ref, "onAnnotationDragFinished", "(Lcom/mapbox/mapboxsdk/plugins/annotation/Circle;)V");
			JValue* __args = stackalloc JValue [1];
			// The one-slot stack buffer holds the only argument, the circle's handle or
			// IntPtr.Zero for null.
			__args [0] = new JValue (circle == null ? IntPtr.Zero : ((global::Java.Lang.Object) circle).Handle);
			JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_onAnnotationDragFinished_Lcom_mapbox_mapboxsdk_plugins_annotation_Circle_, __args);
		}

		static Delegate cb_onAnnotationDragStarted_Lcom_mapbox_mapboxsdk_plugins_annotation_Circle_;
#pragma warning disable 0169
		static Delegate GetOnAnnotationDragStarted_Lcom_mapbox_mapboxsdk_plugins_annotation_Circle_Handler ()
		{
			// Cached on first request like the other two drag handlers, and bound to the
			// drag-started entry point.
			if (cb_onAnnotationDragStarted_Lcom_mapbox_mapboxsdk_plugins_annotation_Circle_ == null)
				cb_onAnnotationDragStarted_Lcom_mapbox_mapboxsdk_plugins_annotation_Circle_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_OnAnnotationDragStarted_Lcom_mapbox_mapboxsdk_plugins_annotation_Circle_);
			return cb_onAnnotationDragStarted_Lcom_mapbox_mapboxsdk_plugins_annotation_Circle_;
		}

		static void n_OnAnnotationDragStarted_Lcom_mapbox_mapboxsdk_plugins_annotation_Circle_ (IntPtr jnienv, IntPtr native__this, IntPtr native_circle)
		{
			// Borrowed references again: both wrappers are looked up with DoNotTransfer, and the
			// managed OnAnnotationDragStarted receives the circle.
			global::Com.Mapbox.Mapboxsdk.Plugins.Annotation.IOnCircleDragListener __this = global::Java.Lang.Object.GetObject<Com.Mapbox.Mapboxsdk.Plugins.Annotation.IOnCircleDragListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Com.Mapbox.Mapboxsdk.Plugins.Annotation.Circle circle = global::Java.Lang.Object.GetObject<Com.Mapbox.Mapboxsdk.Plugins.Annotation.Circle> (native_circle, JniHandleOwnership.DoNotTransfer);
			__this.OnAnnotationDragStarted (circle);
		}
#pragma warning restore 0169

		IntPtr id_onAnnotationDragStarted_Lcom_mapbox_mapboxsdk_plugins_annotation_Circle_;
		public unsafe void OnAnnotationDragStarted (global::Com.Mapbox.Mapboxsdk.Plugins.Annotation.Circle circle)
		{
			// Looks up onAnnotationDragStarted with a Circle-to-void descriptor and keeps the ID
			// for this instance.
			if (id_onAnnotationDragStarted_Lcom_mapbox_mapboxsdk_plugins_annotation_Circle_ == IntPtr.Zero)
				id_onAnnotationDragStarted_Lcom_mapbox_mapboxsdk_plugins_annotation_Circle_ = JNIEnv.GetMethodID (class_ref, "onAnnotationDragStarted", "(Lcom/mapbox/mapboxsdk/plugins/annotation/Circle;)V");
			JValue* __args = stackalloc JValue [1];
			// Calls the Java method on this object's handle. Any result is discarded because the
			// Java method is void.
			__args [0] = new JValue (circle == null ? IntPtr.Zero : ((global::Java.Lang.Object) circle).Handle);
			JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_onAnnotationDragStarted_Lcom_mapbox_mapboxsdk_plugins_annotation_Circle_, __args);
		}

	}
}
