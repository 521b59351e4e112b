/*
 * A layout exposes three one-way bindable properties that a page can bind: whether it sits in a
 * drawer, a command for showing a map, and the activity item to display. Each property wrapper
 * reads and writes its bindable property and ignores writes equal to the current value.
 */
using System.Windows.Input;
using DalleVik.Portable.PageModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActivityPageDetailsViewBase : StackLayout {
        /// <summary>
        /// The registered name IsInDrawer lets XAML bindings find this property; bindings write
        /// through SetValue and bypass the wrapper below.
        /// </summary>
        public static readonly BindableProperty IsInDrawerProperty = BindableProperty.Create("IsInDrawer", typeof(bool), typeof(ActivityPageDetailsViewBase), null, BindingMode.OneWay);

        public bool IsInDrawer {
            get { return (bool)GetValue(IsInDrawerProperty); }
            set {
                if (IsInDrawer == value)
                    return;

                SetValue(IsInDrawerProperty, value);
                OnPropertyChanged(nameof(IsInDrawer));
            }
        }

        public static readonly BindableProperty ShowMapCommandProperty = BindableProperty.Create("ShowMapCommand", typeof(ICommand), typeof(ActivityPageDetailsViewBase), null, BindingMode.OneWay);

        public ICommand ShowMapCommand {
            get { return (ICommand)GetValue(ShowMapCommandProperty); }
            set {
                // The static Equals returns false instead of throwing when the current command is
                // null.
                if (Equals(ShowMapCommand, value))
                    return;

                SetValue(ShowMapCommandProperty, value);
                OnPropertyChanged(nameof(ShowMapCommand));
            }
        }

        public static readonly BindableProperty ItemProperty = BindableProperty.Create("Item", typeof(ActivityListItem), typeof(ActivityPageDetailsViewBase), null, BindingMode.OneWay);

        public ActivityListItem Item {
            get { return (ActivityListItem)GetValue(ItemProperty); }
            set {
                // Reference items are skipped only when their Equals says they match.
                if (Equals(Item, value))
                    return;

                SetValue(ItemProperty, value);
                OnPropertyChanged(nameof(Item));
            }
        }

        public ActivityPageDetailsViewBase() {
        }
    }
}
