/*
 * Hides the native entry's underline by making its background transparent on attach. A null
 * control is skipped, any exception is swallowed, and detaching does not restore the background.
 */
using Android.Graphics;
using Xamarin.Forms.Platform.Android;
using DalleVik.Droid;
using DalleVik.Droid.Effects;
using System;

[assembly: Xamarin.Forms.ExportEffect(typeof(RemoveEntryUnderlineEffect), "RemoveEntryUnderlineEffect")]
namespace DalleVik.Droid.Effects
{	
	public class RemoveEntryUnderlineEffect : PlatformEffect
	{
		protected override void OnAttached ()
		{
			try 
			{
				Control?.SetBackgroundColor (Android.Graphics.Color.Transparent);
			}
			catch (Exception) 
			{
			}
		}

		protected override void OnDetached ()
		{}
	}
}
