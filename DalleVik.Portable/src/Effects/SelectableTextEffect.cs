/*
 * Attaches a routing effect, found through the ID RideCommand.SelectableTextEffect, to a View
 * whenever its Selectable attached property changes.
 */
using System.Linq;
using Xamarin.Forms;

namespace DalleVik.Portable.Effects
{
    public class SelectableTextEffect : RoutingEffect
    {
        public SelectableTextEffect() : base("RideCommand.SelectableTextEffect")
        {
        }

        public static readonly BindableProperty SelectableProperty =
            BindableProperty.CreateAttached("Selectable", typeof(bool), typeof(SelectableTextEffect), false, propertyChanged: OnSelectableChanged);

        public static bool GetSelectable(BindableObject view) => (bool)view.GetValue(SelectableProperty);

        public static void SetSelectable(BindableObject view, bool value) => view.SetValue(SelectableProperty, value);

        private static void OnSelectableChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // The Any check keeps each view to one instance, however often Selectable changes.
            // Setting false on a fresh view does nothing, because false is the default and no
            // change fires.
            if (bindable is View view && !view.Effects.OfType<SelectableTextEffect>().Any())
                view.Effects.Add(new SelectableTextEffect());
        }
    }
}
