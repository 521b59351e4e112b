/*
 * Mirrors the traffic plugin's Java build constants as C# constants and binds the Java class
 * itself, so it can be created from managed code. Each Register attribute ties a constant to its
 * Java field name. Because the values are const, they are copied into calling code at compile
 * time. The peer plumbing and the no-argument constructor follow the same pattern as the other
 * bindings, and all of them read one static member table.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Mapbox.Mapboxsdk.Plugins.Traffic {
	/// <summary>
	/// <para>Automatically generated file. DO NOT MODIFY</para>
	/// </summary>
	[global::Android.Runtime.Register ("com/mapbox/mapboxsdk/plugins/traffic/BuildConfig", DoNotGenerateAcw=true)]
	public sealed partial class BuildConfig : global::Java.Lang.Object {
		/// <summary>
		/// <para>Constant value: "com.mapbox.mapboxsdk.plugins.traffic"</para>
		/// </summary>
		[global::Android.Runtime.Register ("APPLICATION_ID")]
		public const string ApplicationId = (string) "com.mapbox.mapboxsdk.plugins.traffic";
		/// <summary>
		/// <para>Constant value: "release"</para>
		/// </summary>
		[global::Android.Runtime.Register ("BUILD_TYPE")]
		public const string BuildType = (string) "release";
		/// <summary>
		/// <para>Constant value: "false"</para>
		/// </summary>
		[global::Android.Runtime.Register ("DEBUG")]
		public const bool Debug = (bool) false;
		/// <summary>
		/// <para>Constant value: "&quot;&quot;"</para>
		/// </summary>
		[global::Android.Runtime.Register ("FLAVOR")]
		public const string Flavor = (string) "";
		/// <summary>
		/// <para>Constant value: "-1"</para>
		/// </summary>
		[global::Android.Runtime.Register ("VERSION_CODE")]
		public const int VersionCode = (int) -1;
		/// <summary>
		/// <para>Constant value: "&quot;&quot;"</para>
		/// </summary>
		[global::Android.Runtime.Register ("VERSION_NAME")]
		public const string VersionName = (string) "";

		/// <summary>
		/// JNI handle of the Java class, looked up through the static member table.
		/// </summary>
		internal static IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		/// <summary>
		/// Hidden from the debugger and from ordinary code completion; the runtime uses it to reach
		/// Java methods.
		/// </summary>
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Wraps an existing Java object; transfer says whether the given reference is taken over.
		/// </summary>
		internal BuildConfig (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		/// <summary>
		/// Declared after the members that read it, which only read it when they are called, after
		/// static initialization has run.
		/// </summary>
		static readonly JniPeerMembers _members =  new XAPeerMembers ("com/mapbox/mapboxsdk/plugins/traffic/BuildConfig", typeof (BuildConfig));
		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.mapbox.mapboxsdk.plugins.traffic']/class[@name='BuildConfig']/constructor[@name='BuildConfig' and count(parameter)=0]"
		[global::Android.Runtime.Register (".ctor", "()V", "")]
		[global::System.Runtime.Versioning.SupportedOSPlatform ("android21.0")]
		public unsafe BuildConfig () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A handle that is already set means the Java object already exists, so no new one is
			// made.
			if (Handle != IntPtr.Zero)
				return;

			try {
				// The ()V signature takes no arguments, so no argument array is passed.
				var __o = _members.InstanceMethods.StartCreateInstance ("()V", GetType (), null);
				SetHandle (__o.Handle, JniHandleOwnership.TransferLocalRef);
				_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
			} finally {
			}
		}
	}
}
