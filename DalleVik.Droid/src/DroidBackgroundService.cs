/*
 * Android BackgroundService whose constructor ignores the event hub and which only adds an
 * internal setter for the inherited Foreground flag.
 */
using System.Linq;
using Android.Content;
using Android.Locations;
using Android.Media;
using DalleVik.Droid;
using DalleVik.Portable;
using DalleVik.Portable.Models;
using Splat;

namespace DalleVik.Droid
{
	public class DroidBackgroundService: BackgroundService
	{
		public DroidBackgroundService (DalleVik.Portable.Common.Events.IEventHub eventHub)
		{
		}

		// call this from the foreground service
		internal void SetForeground(bool foreground)
		{
			// Foreground is assigned only when the value changes.
			if (this.Foreground != foreground)
			{
				this.Foreground = foreground;
			}
		}
	}
}
