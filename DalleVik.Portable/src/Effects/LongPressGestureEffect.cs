/*
 * Declares attached properties for a long-press command, a tap command, their parameters and an
 * on/off switch, and routes to the platform effect registered under this id. Setting
 * LongPressEnabled is what attaches or detaches the effect on a View. The command and parameter
 * properties only store values on the element, and no code in this class reads them.
 */
using System.Linq;

using Xamarin.Forms;

namespace DalleVik.Portable.Effects
{
    public class LongPressGestureEffect : RoutingEffect
    {
        public LongPressGestureEffect() : base("RideCommand.LongPressGestureEffect")
        {
        }

        /// <summary>
        /// Default is null, so a view without a binding reports no long-press command.
        /// </summary>
        public static readonly BindableProperty LongPressCommandProperty =
            BindableProperty.CreateAttached("LongPressCommand",
            typeof(CommandEx),
            typeof(LongPressGestureEffect),
            null);

        public static CommandEx GetLongPressCommand(BindableObject view)
        {
            return (CommandEx)view.GetValue(LongPressCommandProperty);
        }

        public static void SetLongPressCommand(BindableObject view, CommandEx value)
        {
            view.SetValue(LongPressCommandProperty, value);
        }

        public static readonly BindableProperty LongPressCommandParameterProperty =
            BindableProperty.CreateAttached("LongPressCommandParameter",
            typeof(object),
            typeof(LongPressGestureEffect),
            null);

        public static object GetLongPressCommandParameter(BindableObject view)
        {
            return view.GetValue(LongPressCommandParameterProperty);
        }

        public static void SetLongPressCommandParameter(BindableObject view, object value)
        {
            view.SetValue(LongPressCommandParameterProperty, value);
        }

        /// <summary>
        /// Defaults to false, so the change callback first runs when a view sets the value to true.
        /// </summary>
        public static readonly BindableProperty LongPressEnabledProperty =
            BindableProperty.CreateAttached("LongPressEnabled", typeof(bool), typeof(LongPressGestureEffect), false,
                propertyChanged: OnLongPressEnabledChanged);

        public static bool GetLongPressEnabled(BindableObject view)
        {
            return (bool)view.GetValue(LongPressEnabledProperty);
        }

        public static void SetLongPressEnabled(BindableObject view, bool value)
        {
            view.SetValue(LongPressEnabledProperty, value);
        }

        /// <summary>
        /// Non-View bindables are ignored and keep whatever effects they have.
        /// </summary>
        static void OnLongPressEnabledChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (!(bindable is View view))
                return;

            // True adds a new LongPressGestureEffect; false removes only the first one found.
            // Example: true then false leaves none, and false on a view with no such effect
            // changes nothing.
            if ((bool)newValue)
            {
                view.Effects.Add(new LongPressGestureEffect());
                return;
            }

            var effectToRemove = view.Effects.FirstOrDefault(e => e is LongPressGestureEffect);
            if (effectToRemove != null)
            {
                view.Effects.Remove(effectToRemove);
            }
        }

        /// <summary>
        /// Mirrors the long-press pair: stored on the element with a null default, read by no code
        /// here.
        /// </summary>
        public static readonly BindableProperty TapCommandProperty =
            BindableProperty.CreateAttached("TapCommand", typeof(CommandEx),
            typeof(LongPressGestureEffect),
            null);

        public static CommandEx GetTapCommand(BindableObject view)
        {
            return (CommandEx)view.GetValue(TapCommandProperty);
        }

        public static void SetTapCommand(BindableObject view, CommandEx value)
        {
            view.SetValue(TapCommandProperty, value);
        }

        public static readonly BindableProperty TapCommandParameterProperty =
            BindableProperty.CreateAttached("TapCommandParameter", typeof(object),
            typeof(LongPressGestureEffect),
            null);

        public static object GetTapCommandParameter(BindableObject view)
        {
            return view.GetValue(TapCommandParameterProperty);
        }

        public static void SetTapCommandParameter(BindableObject view, object value)
        {
            view.SetValue(TapCommandParameterProperty, value);
        }
    }
}
