/*
 * Keeps a TextView's text-selection ability in sync with the Selectable attached property of the
 * shared SelectableTextEffect. The property is read on attach and again whenever it changes on the
 * element. Controls that are not TextViews are ignored.
 */
using System.ComponentModel;
using Android.Widget;
using DalleVik.Droid.Effects;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportEffect(typeof(DalleVik.Droid.Effects.SelectableTextEffect), "SelectableTextEffect")]

namespace DalleVik.Droid.Effects
{
    public class SelectableTextEffect : PlatformEffect
    {
        public SelectableTextEffect()
        {
        }

        protected override void OnAttached()
        {
            UpdateSelectable();
        }

        protected override void OnDetached()
        {
        }

        protected override void OnElementPropertyChanged(PropertyChangedEventArgs args)
        {
            if (args.PropertyName == DalleVik.Portable.Effects.SelectableTextEffect.SelectableProperty.PropertyName)
            {
                UpdateSelectable();
            }
        }

        private void UpdateSelectable()
        {
            if (Control is TextView textView)
            {
                // The value is read from the element each time, so the native view always reflects
                // the latest setting.
                textView.SetTextIsSelectable(DalleVik.Portable.Effects.SelectableTextEffect.GetSelectable(Element));
            }
        }
    }
}
