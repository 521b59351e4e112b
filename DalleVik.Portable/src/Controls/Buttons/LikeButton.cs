/*
 * A bindable like control built on an AbsoluteLayout that exposes a like count, whether the
 * current user has liked the item, and a command with its parameter, each defaulting to two-way
 * binding. Each CLR property wraps GetValue and SetValue on its BindableProperty, returns early
 * when the value is unchanged, and then raises a change notification by name. The constructor
 * loads the compiled XAML before touching the stack element, so that element exists when its
 * Android elevation is set.
 */
namespace DalleVik.Portable.Controls.Buttons
{
    using global::Xamarin.Forms;
    using global::Xamarin.Forms.PlatformConfiguration;
    using global::Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
    using global::Xamarin.Forms.Xaml;
    using DalleVik.Portable.Converters;
    using System;
    using System.Windows.Input;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LikeButton : AbsoluteLayout
    {
        /// <summary>
        /// With no default value given, Likes starts at 0 and IsLikedByUser at false, and two-way
        /// mode lets a bound view model receive values the control writes back.
        /// </summary>
        public static readonly BindableProperty LikesProperty = BindableProperty.Create(nameof(Likes), typeof(int), typeof(LikeButton), defaultBindingMode: BindingMode.TwoWay);
        public static readonly BindableProperty IsLikedByUserProperty = BindableProperty.Create(nameof(IsLikedByUser), typeof(bool), typeof(LikeButton), defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(LikeButton), defaultBindingMode: BindingMode.TwoWay);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(LikeButton), defaultBindingMode: BindingMode.TwoWay);

        public LikeButton()
        {
            InitializeComponent();

            // This elevation applies only under the Android platform configuration, and it must
            // follow InitializeComponent, which assigns the stack field.
            this.stack.On<Android>().SetElevation(10);
        }

        public int Likes
        {
            get
            {
                return (int)GetValue(LikesProperty);
            }
            set
            {
                // Bindings and styles call SetValue directly and bypass this setter, so this early
                // return only skips redundant notifications when code assigns the property.
                if (this.Likes == value)
                {
                    return;
                }

                this.SetValue(LikesProperty, value);

                OnPropertyChanged(nameof(Likes));
            }
        }

        public bool IsLikedByUser
        {
            get
            {
                return (bool)GetValue(IsLikedByUserProperty);
            }
            set
            {
                if (this.IsLikedByUser == value)
                {
                    return;
                }

                this.SetValue(IsLikedByUserProperty, value);

                OnPropertyChanged(nameof(IsLikedByUser));
            }
        }

        public ICommand Command
        {
            get
            {
                return (ICommand)GetValue(CommandProperty);
            }
            set
            {
                // object.Equals handles null on either side, so setting an already null command to
                // null returns without raising a notification.
                if (object.Equals(this.Command, value))
                {
                    return;
                }

                this.SetValue(CommandProperty, value);

                OnPropertyChanged(nameof(Command));
            }
        }

        public object CommandParameter
        {
            get
            {
                return GetValue(CommandParameterProperty);
            }
            set
            {
                if (object.Equals(this.CommandParameter, value))
                {
                    return;
                }

                this.SetValue(CommandParameterProperty, value);

                OnPropertyChanged(nameof(CommandParameter));
            }
        }
    }
}
