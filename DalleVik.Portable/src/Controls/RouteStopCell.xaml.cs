/*
 * A XAML-backed Grid control that exposes three bindable properties: whether a delete icon shows,
 * a delete command, and that command's parameter. Each wrapper reads its value with GetValue, and
 * its setter skips equal values before storing and raising OnPropertyChanged.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace DalleVik.Portable.Controls
{
    public partial class RouteStopCell : Grid
    {
        /// <summary>
        /// Defaults to false, so the icon stays hidden until a binding or setter turns it on.
        /// </summary>
        public static readonly BindableProperty IsDeleteIconVisibleProperty =
            BindableProperty.Create(nameof(IsDeleteIconVisible), typeof(bool), typeof(RouteStopCell),
                false, BindingMode.OneWay);

        public static readonly BindableProperty DeleteCommandProperty =
            BindableProperty.Create(nameof(DeleteCommand), typeof(ICommand), typeof(RouteStopCell), null,
                BindingMode.OneWay);

        public ICommand DeleteCommand
        {
            get => (ICommand) GetValue(DeleteCommandProperty);
            set
            {
                // Static Equals copes with a null current command, so assigning null twice raises
                // nothing.
                if (Equals(DeleteCommand, value))
                    return;
                SetValue(DeleteCommandProperty, value);
                // With no argument, the caller's name, DeleteCommand, is reported as the changed
                // property.
                OnPropertyChanged();
            }
        }

        public RouteStopCell()
        {
            // Builds the child elements declared in the XAML layout.
            InitializeComponent();
        }

        public bool IsDeleteIconVisible
        {
            get => (bool) GetValue(IsDeleteIconVisibleProperty);
            set
            {
                if (IsDeleteIconVisible == value)
                    return;
                SetValue(IsDeleteIconVisibleProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Typed as object, so any value can be bound here.
        /// </summary>
        public static readonly BindableProperty DeleteCommandParameterProperty =
            BindableProperty.Create(nameof(DeleteCommandParameter), typeof(object), typeof(RouteStopCell), null,
                BindingMode.OneWay);

        public object DeleteCommandParameter
        {
            get => GetValue(DeleteCommandParameterProperty);
            set
            {
                if (Equals(DeleteCommandParameter, value))
                    return;
                SetValue(DeleteCommandParameterProperty, value);
                OnPropertyChanged();
            }
        }
    }
}
