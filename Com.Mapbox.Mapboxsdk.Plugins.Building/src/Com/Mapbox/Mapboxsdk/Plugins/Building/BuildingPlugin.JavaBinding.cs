/*
 * Wraps a Java map-building plugin class as a managed peer so C# code can create and hold it. A
 * single static member table, shared by every instance, resolves the Java class by its JNI name
 * and caches the constructor lookups. The class handle and threshold properties all read from that
 * table. Each public constructor marshals its arguments into a stack array, asks the table to
 * create the Java object, then adopts the returned reference as this object's handle.
 */
#pragma warning disable 1591

using System;
using Android.Runtime;
using Java.Interop;

			namespace Com.Mapbox.Mapboxsdk.Plugins.Building {
	[global::Android.Runtime.Register ("com/mapbox/mapboxsdk/plugins/building/BuildingPlugin", DoNotGenerateAcw=true)]
	public sealed partial class BuildingPlugin : global::Java.Lang.Object {

		// This field needs to be specified in source code and not as custom attribute
		// because some of the constants are un-compilable.
		[global::Android.Runtime.Register ("LAYER_ID")]
		public const string LayerId = "mapbox-android-plugin-3d-buildings";

		/// <summary>
		/// Keyed by the JNI class name and built once per type, when the class is first used.
		/// </summary>
		static readonly global::Java.Interop.JniPeerMembers _members = new XAPeerMembers ("com/mapbox/mapboxsdk/plugins/building/BuildingPlugin", typeof (BuildingPlugin));
		internal static new IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// Together with ThresholdType, lets the runtime tell this exact type apart from a managed
		/// subclass when dispatching calls.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Wraps a Java object that already exists; transfer says whether this peer takes over the
		/// given reference.
		/// </summary>
		internal BuildingPlugin (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		// Metadata.xml XPath constructor reference: path="//package[@name='com.mapbox.mapboxsdk.plugins.building']/class[@name='BuildingPlugin' and count(parameter)=3 and parameter[1][@type='com.mapbox.mapboxsdk.maps.MapView'] and parameter[2][@type='com.mapbox.mapboxsdk.maps.MapboxMap'] and parameter[3][@type='com.mapbox.mapboxsdk.maps.Style']]"
		[global::Android.Runtime.Register (".ctor", "(Lcom/mapbox/mapboxsdk/maps/MapView;Lcom/mapbox/mapboxsdk/maps/MapboxMap;Lcom/mapbox/mapboxsdk/maps/Style;)V", "")]
		public unsafe BuildingPlugin (global::Com.Mapbox.Mapboxsdk.Maps.MapView mapView, global::Com.Mapbox.Mapboxsdk.Maps.MapboxMap mapboxMap, global::Com.Mapbox.Mapboxsdk.Maps.Style style) : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A handle that is already set means the Java object exists and this peer is being
			// attached to it, so nothing more is created.
			if (Handle != IntPtr.Zero)
				return;

			try {
				// Slot order must match the parameter order in the JNI signature string.
				JniArgumentValue* __args = stackalloc JniArgumentValue [3];
				__args [0] = new JniArgumentValue (mapView);
				__args [1] = new JniArgumentValue (mapboxMap);
				__args [2] = new JniArgumentValue (style);
				// Start creates the Java object for this type, SetHandle adopts the local
				// reference it returns, and Finish completes construction, so the handle is
				// already set when Finish runs.
				var __r = _members.InstanceMethods.StartCreateInstance ("(Lcom/mapbox/mapboxsdk/maps/MapView;Lcom/mapbox/mapboxsdk/maps/MapboxMap;Lcom/mapbox/mapboxsdk/maps/Style;)V", GetType (), __args);
				SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
				_members.InstanceMethods.FinishCreateInstance ("(Lcom/mapbox/mapboxsdk/maps/MapView;Lcom/mapbox/mapboxsdk/maps/MapboxMap;Lcom/mapbox/mapboxsdk/maps/Style;)V", this, __args);
			} finally {
				// Keeps the argument wrappers alive until the JNI calls are over, so their Java
				// references are not released while still in use.
				global::System.GC.KeepAlive (mapView);
				global::System.GC.KeepAlive (mapboxMap);
				global::System.GC.KeepAlive (style);
			}
		}

		// Metadata.xml XPath constructor reference: path="//package[@name='com.mapbox.mapboxsdk.plugins.building']/class[@name='BuildingPlugin' and count(parameter)=4 and parameter[1][@type='com.mapbox.mapboxsdk.maps.MapView'] and parameter[2][@type='com.mapbox.mapboxsdk.maps.MapboxMap'] and parameter[3][@type='com.mapbox.mapboxsdk.maps.Style'] and parameter[4][@type='java.lang.String']]"
		[global::Android.Runtime.Register (".ctor", "(Lcom/mapbox/mapboxsdk/maps/MapView;Lcom/mapbox/mapboxsdk/maps/MapboxMap;Lcom/mapbox/mapboxsdk/maps/Style;Ljava/lang/String;)V", "")]
		public unsafe BuildingPlugin (global::Com.Mapbox.Mapboxsdk.Maps.MapView mapView, global::Com.Mapbox.Mapboxsdk.Maps.MapboxMap mapboxMap, global::Com.Mapbox.Mapboxsdk.Maps.Style style, string belowLayer) : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			if (Handle != IntPtr.Zero)
				return;

			// The string becomes a JNI local reference, which the finally block deletes even when
			// construction throws.
			IntPtr native_belowLayer = JNIEnv.NewString (belowLayer);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [4];
				__args [0] = new JniArgumentValue (mapView);
				__args [1] = new JniArgumentValue (mapboxMap);
				__args [2] = new JniArgumentValue (style);
				__args [3] = new JniArgumentValue (native_belowLayer);
				var __r = _members.InstanceMethods.StartCreateInstance ("(Lcom/mapbox/mapboxsdk/maps/MapView;Lcom/mapbox/mapboxsdk/maps/MapboxMap;Lcom/mapbox/mapboxsdk/maps/Style;Ljava/lang/String;)V", GetType (), __args);
				SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
				_members.InstanceMethods.FinishCreateInstance ("(Lcom/mapbox/mapboxsdk/maps/MapView;Lcom/mapbox/mapboxsdk/maps/MapboxMap;Lcom/mapbox/mapboxsdk/maps/Style;Ljava/lang/String;)V", this, __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_belowLayer);
				global::System.GC.KeepAlive (mapView);
				global::System.GC.KeepAlive (mapboxMap);
				global::System.GC.KeepAlive (style);
			}
		}

	}
}
#pragma warning restore 1591
