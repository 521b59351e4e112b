/*
 * Binds a Java traffic plugin class so C# code can build it against a map view, a map and a style,
 * optionally placed below a named layer, and then query or toggle its visibility. A static member
 * table keyed by the Java class name serves every instance. The handle and threshold properties
 * read from it, the constructors create the Java object through it, and IsVisible and
 * SetVisibility call Java methods by name and JNI signature. Each constructor turns its peers into
 * raw handles, creates the object, adopts the returned reference and releases temporaries in a
 * finally block.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Mapbox.Mapboxsdk.Plugins.Traffic {
	/// <summary>
	/// <para>The TrafficPlugin lets you visualise traffic conditions in the map. It's possible to display low, moderate, heavy and severe traffic conditions. <para> <h2>Add TrafficPlugin to an Activity</h2> <pre class="prettyprint"> // Create an instance of `TrafficPlugin`. A plugin instance needs `MapView`, `MapboxMap` <para> </para></pre></para>
	/// </summary>
	[global::Android.Runtime.Register ("com/mapbox/mapboxsdk/plugins/traffic/TrafficPlugin", DoNotGenerateAcw=true)]
	public sealed partial class TrafficPlugin : global::Java.Lang.Object {

		/// <summary>
		/// Raw JNI handle of the Java class.
		/// </summary>
		internal static IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		/// <summary>
		/// The base object uses this table to reach Java methods; it is hidden from the debugger
		/// and from normal code completion.
		/// </summary>
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		protected override IntPtr ThresholdClass {
			// Together with ThresholdType, lets the runtime tell this exact type apart from a
			// managed subclass.
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Wraps an existing Java object; transfer says whether this peer takes over the given
		/// reference.
		/// </summary>
		internal TrafficPlugin (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		static readonly JniPeerMembers _members =  new XAPeerMembers ("com/mapbox/mapboxsdk/plugins/traffic/TrafficPlugin", typeof (TrafficPlugin));

		/// <summary>
		/// Read from Java on every access; nothing is cached on the managed side.
		/// </summary>
		public unsafe bool IsVisible {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.mapbox.mapboxsdk.plugins.traffic']/class[@name='TrafficPlugin']/method[@name='isVisible' and count(parameter)=0]"
			[global::Android.Runtime.Register ("isVisible", "()Z", "")]
			get {
				return _members.InstanceMethods.InvokeAbstractBooleanMethod ("isVisible.()Z", this, null);
			}
		}

		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.mapbox.mapboxsdk.plugins.traffic']/class[@name='TrafficPlugin']/constructor[@name='TrafficPlugin' and count(parameter)=3 and parameter[1][@type='com.mapbox.mapboxsdk.maps.MapView'] and parameter[2][@type='com.mapbox.mapboxsdk.maps.MapboxMap'] and parameter[3][@type='com.mapbox.mapboxsdk.maps.Style']]"
		[global::Android.Runtime.Register (".ctor", "(Lcom/mapbox/mapboxsdk/maps/MapView;Lcom/mapbox/mapboxsdk/maps/MapboxMap;Lcom/mapbox/mapboxsdk/maps/Style;)V", "")]
		[global::System.Runtime.Versioning.SupportedOSPlatform ("android21.0")]
		public unsafe TrafficPlugin (global::Com.Mapbox.Mapboxsdk.Maps.MapView mapView, global::Com.Mapbox.Mapboxsdk.Maps.MapboxMap mapboxMap, global::Com.Mapbox.Mapboxsdk.Maps.Style style) : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A handle that is already set means the Java object exists and this peer is attached
			// to it, so nothing is created.
			if (Handle != IntPtr.Zero)
				return;

			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [3];
				// A null wrapper becomes IntPtr.Zero, which reaches the Java constructor as null;
				// otherwise the wrapper's raw handle is passed.
				__args [0] = new JniArgumentValue ((mapView == null) ? IntPtr.Zero : ((global::Java.Lang.Object) mapView).Handle);
				__args [1] = new JniArgumentValue ((mapboxMap == null) ? IntPtr.Zero : ((global::Java.Lang.Object) mapboxMap).Handle);
				__args [2] = new JniArgumentValue ((style == null) ? IntPtr.Zero : ((global::Java.Lang.Object) style).Handle);
				// Start creates the object for this type, SetHandle takes over the returned local
				// reference, and Finish completes construction, so the handle is in place before
				// Finish runs.
				var __o = _members.InstanceMethods.StartCreateInstance ("(Lcom/mapbox/mapboxsdk/maps/MapView;Lcom/mapbox/mapboxsdk/maps/MapboxMap;Lcom/mapbox/mapboxsdk/maps/Style;)V", GetType (), __args);
				SetHandle (__o.Handle, JniHandleOwnership.TransferLocalRef);
				_members.InstanceMethods.FinishCreateInstance ("(Lcom/mapbox/mapboxsdk/maps/MapView;Lcom/mapbox/mapboxsdk/maps/MapboxMap;Lcom/mapbox/mapboxsdk/maps/Style;)V", this, __args);
			} finally {
				// Keeps the wrappers alive until the JNI calls finish, so the handles passed above
				// stay valid.
				global::System.GC.KeepAlive (mapView);
				global::System.GC.KeepAlive (mapboxMap);
				global::System.GC.KeepAlive (style);
			}
		}

		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.mapbox.mapboxsdk.plugins.traffic']/class[@name='TrafficPlugin']/constructor[@name='TrafficPlugin' and count(parameter)=4 and parameter[1][@type='com.mapbox.mapboxsdk.maps.MapView'] and parameter[2][@type='com.mapbox.mapboxsdk.maps.MapboxMap'] and parameter[3][@type='com.mapbox.mapboxsdk.maps.Style'] and parameter[4][@type='java.lang.String']]"
		[global::Android.Runtime.Register (".ctor", "(Lcom/mapbox/mapboxsdk/maps/MapView;Lcom/mapbox/mapboxsdk/maps/MapboxMap;Lcom/mapbox/mapboxsdk/maps/Style;Ljava/lang/String;)V", "")]
		[global::System.Runtime.Versioning.SupportedOSPlatform ("android21.0")]
		public unsafe TrafficPlugin (global::Com.Mapbox.Mapboxsdk.Maps.MapView mapView, global::Com.Mapbox.Mapboxsdk.Maps.MapboxMap mapboxMap, global::Com.Mapbox.Mapboxsdk.Maps.Style style, string belowLayer) : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			if (Handle != IntPtr.Zero)
				return;

			// Made before the try, so the finally block can always delete this local string
			// reference.
			IntPtr native_belowLayer = global::Android.Runtime.JNIEnv.NewString (belowLayer);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [4];
				__args [0] = new JniArgumentValue ((mapView == null) ? IntPtr.Zero : ((global::Java.Lang.Object) mapView).Handle);
				__args [1] = new JniArgumentValue ((mapboxMap == null) ? IntPtr.Zero : ((global::Java.Lang.Object) mapboxMap).Handle);
				__args [2] = new JniArgumentValue ((style == null) ? IntPtr.Zero : ((global::Java.Lang.Object) style).Handle);
				// The fourth slot matches the Ljava/lang/String; parameter at the end of the
				// signature.
				__args [3] = new JniArgumentValue (native_belowLayer);
				var __o = _members.InstanceMethods.StartCreateInstance ("(Lcom/mapbox/mapboxsdk/maps/MapView;Lcom/mapbox/mapboxsdk/maps/MapboxMap;Lcom/mapbox/mapboxsdk/maps/Style;Ljava/lang/String;)V", GetType (), __args);
				SetHandle (__o.Handle, JniHandleOwnership.TransferLocalRef);
				_members.InstanceMethods.FinishCreateInstance ("(Lcom/mapbox/mapboxsdk/maps/MapView;Lcom/mapbox/mapboxsdk/maps/MapboxMap;Lcom/mapbox/mapboxsdk/maps/Style;Ljava/lang/String;)V", this, __args);
			} finally {
				global::Android.Runtime.JNIEnv.DeleteLocalRef (native_belowLayer);
				global::System.GC.KeepAlive (mapView);
				global::System.GC.KeepAlive (mapboxMap);
				global::System.GC.KeepAlive (style);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.mapbox.mapboxsdk.plugins.traffic']/class[@name='TrafficPlugin']/method[@name='setVisibility' and count(parameter)=1 and parameter[1][@type='boolean']]"
		[global::Android.Runtime.Register ("setVisibility", "(Z)V", "")]
		public unsafe void SetVisibility (bool visible)
		{
			// The boolean goes into a one-slot stack array, and Z in the signature marks it as a
			// Java boolean.
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			__args [0] = new JniArgumentValue (visible);
			_members.InstanceMethods.InvokeAbstractVoidMethod ("setVisibility.(Z)V", this, __args);
		}
	}
}
