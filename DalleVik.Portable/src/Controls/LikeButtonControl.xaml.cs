/*
 * A Grid-based like button that exposes a command, an image and a like count as bindable
 * properties for XAML to bind. Each CLR setter returns early on an equal value; otherwise it
 * writes through SetValue and then raises PropertyChanged. When the button is pressed, the bound
 * command runs with the control's BindingContext as its parameter, so the command receives the
 * item this control is bound to.
 */
using System.Windows.Input;

using Xamarin.Forms;

namespace DalleVik.Portable.Controls
{
    public partial class LikeButtonControl : Grid
    {
        public ICommand ToggleLikeCommand
        {
            get => (ICommand)GetValue(ToggleLikeCommandProperty);
            set
            {
                // Equals also treats two nulls as equal, so clearing an already empty command does
                // nothing.
                if (Equals(ToggleLikeCommand, value))
                {
                    return;
                }

                SetValue(ToggleLikeCommandProperty, value);
                OnPropertyChanged();
            }
        }

        public ImageSource Image
        {
            get => (ImageSource)GetValue(ImageProperty);
            set
            {
                if (Equals(Image, value))
                {
                    return;
                }

                SetValue(ImageProperty, value);
                OnPropertyChanged();
            }
        }

        public int Likes
        {
            get => (int)GetValue(LikesProperty);
            set
            {
                if (Likes == value)
                {
                    return;
                }

                SetValue(LikesProperty, value);
                OnPropertyChanged();
            }
        }

        public static readonly BindableProperty ToggleLikeCommandProperty =
            BindableProperty.Create(nameof(ToggleLikeCommand), typeof(ICommand), typeof(LikeButtonControl), null, BindingMode.OneWay, null);

        public static readonly BindableProperty ImageProperty =
            BindableProperty.Create(nameof(Image), typeof(ImageSource), typeof(LikeButtonControl), null, BindingMode.OneWay, null);

        public static readonly BindableProperty LikesProperty =
            BindableProperty.Create(nameof(Likes), typeof(int), typeof(LikeButtonControl), null, BindingMode.OneWay, null);

        public LikeButtonControl()
        {
            InitializeComponent();
        }

        private void LikeButton_Pressed(object sender, System.EventArgs e)
        {
            // With no command bound, the press is ignored; CanExecute is not consulted before
            // Execute.
            ToggleLikeCommand?.Execute(BindingContext);
        }
    }
}
