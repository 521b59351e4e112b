/*
 * A reusable StackLayout for an activity list entry, holding the item it shows, three commands for
 * share, favorite and like actions, and three flags that show or hide each of those actions. Each
 * value lives in a static BindableProperty, so a page can bind to it from XAML. Each CLR property
 * wrapper reads the stored value and writes it only when it differs. All bindings are declared
 * OneWay, so values flow from the binding source into the control and are never pushed back.
 * InitializeComponent in the constructor loads the markup of this partial class.
 */
using System.Windows.Input;
using DalleVik.Portable.Converters;
using DalleVik.Portable.PageModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Controls
{
	public partial class ActivityItemButtons : StackLayout
    {
        /// <summary>
        /// Registers Item as bindable with a null default, so the control has no item until a
        /// binding or code supplies one.
        /// </summary>
        public static readonly BindableProperty ItemProperty = BindableProperty.Create
        (
            propertyName: nameof(Item),
            returnType: typeof(ActivityListItem),
            declaringType: typeof(ActivityItemButtons),
            defaultValue: default(ActivityListItem),
            defaultBindingMode: BindingMode.OneWay
        );

        public ActivityListItem Item
        {
            set
            {
                // The static object.Equals accepts null on either side, so clearing an unset Item
                // returns early instead of failing; for other values, ActivityListItem's own
                // Equals decides whether two items count as the same.
                if (Equals(Item, value))
                    return;
                // Bindings and styles write through SetValue on the BindableProperty directly, so
                // this setter and its equality check run only when code assigns the CLR property.
                SetValue(ItemProperty, value);
                OnPropertyChanged(nameof(Item));
            }
            get => (ActivityListItem)GetValue(ItemProperty);
        }

        /// <summary>
        /// The share command defaults to null, so no share command is set until the owner binds
        /// one; the favorite and like commands below follow the same pattern.
        /// </summary>
        public static readonly BindableProperty ShareTappedCommandProperty = BindableProperty.Create
        (
            propertyName: nameof(ShareTappedCommand),
            returnType: typeof(ICommand),
            declaringType: typeof(ActivityItemButtons),
            defaultValue: default(ICommand),
            defaultBindingMode: BindingMode.OneWay
        );

        public ICommand ShareTappedCommand
        {
            set
            {
                // Commands are compared with object.Equals, which for most ICommand types means
                // reference identity, so assigning the same instance again does nothing.
                if (Equals(ShareTappedCommand, value))
                    return;
                SetValue(ShareTappedCommandProperty, value);
                OnPropertyChanged(nameof(ShareTappedCommand));
            }
            get => (ICommand)GetValue(ShareTappedCommandProperty);
        }

        public static readonly BindableProperty FavoriteTappedCommandProperty = BindableProperty.Create
        (
            propertyName: nameof(FavoriteTappedCommand),
            returnType: typeof(ICommand),
            declaringType: typeof(ActivityItemButtons),
            defaultValue: default(ICommand),
            defaultBindingMode: BindingMode.OneWay
        );

        public ICommand FavoriteTappedCommand
        {
            set
            {
                if (Equals(FavoriteTappedCommand, value))
                    return;
                SetValue(FavoriteTappedCommandProperty, value);
                OnPropertyChanged(nameof(FavoriteTappedCommand));
            }
            get => (ICommand)GetValue(FavoriteTappedCommandProperty);
        }

        public static readonly BindableProperty ToggleLikeCommandProperty = BindableProperty.Create
        (
            propertyName: nameof(ToggleLikeCommand),
            returnType: typeof(ICommand),
            declaringType: typeof(ActivityItemButtons),
            defaultValue: default(ICommand),
            defaultBindingMode: BindingMode.OneWay
        );

        public ICommand ToggleLikeCommand
        {
            set
            {
                if (Equals(ToggleLikeCommand, value))
                    return;
                SetValue(ToggleLikeCommandProperty, value);
                OnPropertyChanged(nameof(ToggleLikeCommand));
            }
            get => (ICommand)GetValue(ToggleLikeCommandProperty);
        }

        /// <summary>
        /// The visibility flags default to true, so the favorite, like and share actions are all
        /// shown unless a binding or code sets a flag to false.
        /// </summary>
        public static readonly BindableProperty IsFavoriteButtonVisibleProperty = BindableProperty.Create
        (
            propertyName: nameof(IsFavoriteButtonVisible),
            returnType: typeof(bool),
            declaringType: typeof(ActivityItemButtons),
            defaultValue: true,
            defaultBindingMode: BindingMode.OneWay
        );

        public bool IsFavoriteButtonVisible
        {
            set
            {
                // A plain bool comparison is enough here, since the stored value is a non-null
                // bool that starts from the true default.
                if (IsFavoriteButtonVisible == value)
                    return;
                SetValue(IsFavoriteButtonVisibleProperty, value);
                OnPropertyChanged(nameof(IsFavoriteButtonVisible));
            }
            get => (bool)GetValue(IsFavoriteButtonVisibleProperty);
        }

        public static readonly BindableProperty IsLikeButtonVisibleProperty = BindableProperty.Create
        (
            propertyName: nameof(IsLikeButtonVisible),
            returnType: typeof(bool),
            declaringType: typeof(ActivityItemButtons),
            defaultValue: true,
            defaultBindingMode: BindingMode.OneWay
        );

        public bool IsLikeButtonVisible
        {
            set
            {
                if (IsLikeButtonVisible == value)
                    return;
                SetValue(IsLikeButtonVisibleProperty, value);
                OnPropertyChanged(nameof(IsLikeButtonVisible));
            }
            get => (bool)GetValue(IsLikeButtonVisibleProperty);
        }

        public static readonly BindableProperty IsShareButtonVisibleProperty = BindableProperty.Create
        (
            propertyName: nameof(IsShareButtonVisible),
            returnType: typeof(bool),
            declaringType: typeof(ActivityItemButtons),
            defaultValue: true,
            defaultBindingMode: BindingMode.OneWay
        );

        public bool IsShareButtonVisible
        {
            set
            {
                if (IsShareButtonVisible == value)
                    return;
                SetValue(IsShareButtonVisibleProperty, value);
                OnPropertyChanged(nameof(IsShareButtonVisible));
            }
            get => (bool)GetValue(IsShareButtonVisibleProperty);
        }

        public ActivityItemButtons()
		{
			// Builds the child elements declared in this partial class's XAML; code that touches
			// those elements must run after this call.
			InitializeComponent ();
		}
    }
}
