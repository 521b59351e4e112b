#pragma warning disable 1591

using System;
using Android.Runtime;
using Java.Interop;

			namespace Com.Mapbox.Mapboxsdk.Plugins.Building {
	[global::Android.Runtime.Register ("com/mapbox/mapboxsdk/plugins/building/BuildConfig", DoNotGenerateAcw=true)]
	public sealed partial class BuildConfig : global::Java.Lang.Object {
		// This field needs to be specified in source code and not as custom attribute
		// because some of the constants are un-compilable.
		[global::Android.Runtime.Register ("APPLICATION_ID")]
		public const string ApplicationId = "com.mapbox.mapboxsdk.plugins.building";
		// This field needs to be specified in source code and not as custom attribute
		// because some of the constants are un-compilable.
		[global::Android.Runtime.Register ("BUILD_TYPE")]
		public const string BuildType = "release";
		[global::Android.Runtime.Register ("FLAVOR")]
		public const string Flavor = "";
		[global::Android.Runtime.Register ("VERSION_CODE")]
		public const int VersionCode = -1;
		[global::Android.Runtime.Register ("VERSION_NAME")]
		public const string VersionName = "";

		/// <summary>
		/// One shared member table per class; every peer lookup and call below resolves through
		/// this JNI class name.
		/// </summary>
		static readonly global::Java.Interop.JniPeerMembers _members = new XAPeerMembers ("com/mapbox/mapboxsdk/plugins/building/BuildConfig", typeof (BuildConfig));
		internal static new IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		internal BuildConfig (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		// Metadata.xml XPath constructor reference: path="//package[@name='com.mapbox.mapboxsdk.plugins.building']/class[@name='BuildConfig']/constructor[@name='BuildConfig' and count(parameter)=0]"
		[global::Android.Runtime.Register (".ctor", "()V", "")]
		public unsafe BuildConfig () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A derived managed type may already have created the Java object, so a second
			// instance is not started.
			if (Handle != IntPtr.Zero)
				return;

			// Creating the instance is split into start and finish so the handle is set before the
			// Java constructor runs.
			var __r = _members.InstanceMethods.StartCreateInstance ("()V", GetType (), null);
			// Takes over the local reference returned by creation, so the peer owns it.
			SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
		}

	}
}
#pragma warning restore 1591
