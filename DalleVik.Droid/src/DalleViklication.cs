/*
 * Android application class that, when the process starts, stores the application context in a
 * static field for GetContext and then starts the Branch and Localytics SDKs, giving Localytics
 * the Android key from AppConfig.
 */
using Android.App;
using Android.Runtime;
using BranchXamarinSDK;
using LocalyticsXamarin.Android;
using Splat;
using DalleVik.Portable;
using System;

namespace DalleVik.Droid
{
	[Application (Theme = "@android:style/Theme.Holo.Light")]
	public class DalleViklication : Application, IEnableLogger
	{
		private static Android.Content.Context theContext;

		public DalleViklication (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		public static Android.Content.Context GetContext ()
		{
			return theContext;
		}

		public override void OnCreate ()
		{
			base.OnCreate ();

			// GetContext returns null until this runs, so callers must not use it before OnCreate.
			theContext = this.ApplicationContext;

			BranchAndroid.GetAutoInstance(this.ApplicationContext);

			Localytics.SetOption("ll_app_key", AppConfig.LocalyticsKeyAndroid);
			Localytics.AutoIntegrate(this);
		}
	}
}
