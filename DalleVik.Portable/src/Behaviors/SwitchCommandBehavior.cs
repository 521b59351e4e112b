/*
 * Turns a Switch's Toggled event into an ICommand call. While attached, each toggle executes
 * Command with a Parameter that pairs the switch's new value with the bound CommandParameter, so
 * the command receives both in one object.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace DalleVik.Portable.Behaviors
{
    public class SwitchCommandBehavior : BehaviorBase<Switch>
    {
        public static readonly BindableProperty CommandProperty =
        BindableProperty.Create(propertyName: "Command",
                                returnType: typeof(ICommand),
                                declaringType: typeof(SwitchCommandBehavior));

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public static readonly BindableProperty CommandParameterProperty =
        BindableProperty.Create(propertyName: "CommandParameter",
                                returnType: typeof(object),
                                declaringType: typeof(SwitchCommandBehavior));

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        protected override void OnAttachedTo(Switch bindable)
        {
            base.OnAttachedTo(bindable);
            AssociatedObject.Toggled += OnSwitchToggled;
        }
        protected override void OnDetachingFrom(Switch bindable)
        {
            AssociatedObject.Toggled -= OnSwitchToggled;
            base.OnDetachingFrom(bindable);
        }

        void OnSwitchToggled(object sender, ToggledEventArgs e)
        {
            // With no command bound, the toggle is ignored. The argument is always a Parameter,
            // never the raw CommandParameter, so commands must unpack it.
            Command?.Execute(new Parameter(e.Value, CommandParameter));
        }

        /// <summary>
        /// Carries the toggled state and the caller's CommandParameter. The setters are private, so
        /// values are fixed at construction.
        /// </summary>
        public class Parameter
        {
            public Parameter(bool toggled, object parameter)
            {
                Toggled = toggled;
                CommandParameter = parameter;
            }

            public bool Toggled { get; private set; }

            public object CommandParameter { get; private set; }
        }
    }
}
