/*
 * Forwards native click and long-click events of an Android view to the tap and long-press
 * commands that the portable LongPressGestureEffect stores on the Forms element. OnAttached and
 * OnDetached add and remove the same two handlers, and the attached flag keeps a repeated call
 * from adding them twice or removing handlers that were never added.
 */
using Android.Content;
using Android.Views;
using DalleVik.Portable;
using DalleVik.Portable.Effects;
using DalleVik.Droid;
using DalleVik.Droid.Effects;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly:ExportEffect (typeof(DalleVik.Droid.Effects.LongPressGestureEffect), nameof(DalleVik.Portable.Effects.LongPressGestureEffect))]
namespace DalleVik.Droid.Effects {
	public class LongPressGestureEffect : PlatformEffect {
		bool attached;

		protected override void OnAttached ()
		{			
			if (!this.attached)
			{
				// Elements without a native control, such as layouts, get the handlers on the
				// container view; OnDetached makes the same choice, so it unhooks from the view it
				// hooked.
				if (Control != null)
				{
					Control.LongClickable = true;
					Control.LongClick += HandleLongClick;
					Control.Click += HandleClick;
				}
				else
				{
					Container.LongClickable = true;
					Container.LongClick += HandleLongClick;
					Container.Click += HandleClick;
				}

				this.attached = true;
			}
		}

		protected override void OnDetached ()
		{
			if (this.attached)
			{				
				if (Control != null)
				{
					Control.LongClickable = false;
					Control.LongClick -= HandleLongClick;
					Control.Click -= HandleClick;
				}
				else
				{
					Container.LongClickable = false;
					Container.LongClick -= HandleLongClick;
					Container.Click -= HandleClick;
				}

				this.attached = false;
			}
		}

		void HandleLongClick (object sender, Android.Views.View.LongClickEventArgs e)
		{
			// Command and parameter are read when the event fires, so a binding changed after
			// attach takes effect on the next press.
			CommandEx command = DalleVik.Portable.Effects.LongPressGestureEffect.GetLongPressCommand (Element);
			object parameter = DalleVik.Portable.Effects.LongPressGestureEffect.GetLongPressCommandParameter (Element);

			if (command == null)
				return;

			command.Execute (parameter);
		}

		void HandleClick(object sender, EventArgs e)
		{
			CommandEx command = DalleVik.Portable.Effects.LongPressGestureEffect.GetTapCommand(Element);
			object parameter = DalleVik.Portable.Effects.LongPressGestureEffect.GetTapCommandParameter(Element);

			if (command == null)
				return;

			command.Execute(parameter);
		}
	}
}
