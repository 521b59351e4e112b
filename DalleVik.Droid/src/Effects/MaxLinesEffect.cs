/*
 * Finds the portable MaxLinesEffect among the element's effects and copies its MaxLines value onto
 * the platform text view.
 */
using System.Linq;
using Android.Widget;
using DalleVik.Droid.Effects;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportEffect(typeof(DalleVik.Droid.Effects.MaxLinesEffect), "MaxLinesEffect")]

namespace DalleVik.Droid.Effects
{
    public class MaxLinesEffect : PlatformEffect
    {
        public MaxLinesEffect()
        {
        }

        protected override void OnAttached()
        {
            // MaxLines is read from the shared effect once, at attach. Later changes to it are not
            // applied.
            var effect = (DalleVik.Portable.Effects.MaxLinesEffect) Element.Effects.
                FirstOrDefault(e => e is DalleVik.Portable.Effects.MaxLinesEffect);
            // If the element carries no portable MaxLinesEffect, FirstOrDefault returns null and
            // nothing changes.
            if (effect != null)
            {
                // Controls that are not a TextView are skipped.
                if (Control is TextView textView)
                {
                    textView.SetMaxLines(effect.MaxLines);
                }
            }
        }

        /// <summary>
        /// Detaching restores nothing, so the line limit stays on the view.
        /// </summary>
        protected override void OnDetached()
        {
        }
    }
}
