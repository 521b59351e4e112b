/*
 * Shows a count badge made of a background, a pulsing background and a label, which are shown or
 * hidden together based on Count and DisplayWhenZero. It can also run a repeating pulse on the
 * pulsing background. Changes to Count or DisplayWhenZero go through UpdateCount, which stores the
 * result in badgeIsVisible. Changes to PlayCounterAnimation go through UpdatePlayCounterAnimation,
 * which reads that flag, so the pulse only starts or stops if the badge was visible at that
 * moment.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BadgeCounterControl : ContentView
    {
        public BadgeCounterControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Two-way and false by default; every change, from code or a binding, starts or stops the
        /// pulse through UpdatePlayCounterAnimation.
        /// </summary>
        public static readonly BindableProperty PlayCounterAnimationProperty = BindableProperty.Create(
            nameof(PlayCounterAnimation),
            typeof(bool),
            typeof(BadgeCounterControl),
            false,
            BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((BadgeCounterControl)bindable).UpdatePlayCounterAnimation());

        public static readonly BindableProperty CountProperty = BindableProperty.Create(
            nameof(Count),
            typeof(int),
            typeof(BadgeCounterControl),
            default(int),
            BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((BadgeCounterControl)bindable).UpdateCount());

        /// <summary>
        /// Shares its change handler with Count, so changing either one recomputes visibility and
        /// the label text.
        /// </summary>
        public static readonly BindableProperty DisplayWhenZeroProperty = BindableProperty.Create(
            nameof(DisplayWhenZero),
            typeof(bool),
            typeof(BadgeCounterControl),
            false,
            BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((BadgeCounterControl)bindable).UpdateCount());

        public int Count
        {
            get => (int)GetValue(CountProperty);
            set
            {
                if (Count == value)
                {
                    return;
                }

                SetValue(CountProperty, value);
                OnPropertyChanged();
            }
        }

        public bool DisplayWhenZero
        {
            get => (bool)GetValue(DisplayWhenZeroProperty);
            set
            {
                if (DisplayWhenZero == value)
                {
                    return;
                }

                SetValue(DisplayWhenZeroProperty, value);
                OnPropertyChanged();
            }
        }

        public bool PlayCounterAnimation
        {
            get => (bool)GetValue(PlayCounterAnimationProperty);
            set
            {
                if (PlayCounterAnimation == value)
                {
                    return;
                }

                SetValue(PlayCounterAnimationProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Names this control's animation so AbortAnimation can stop it; the Guid suffix gives each
        /// instance a distinct name.
        /// </summary>
        private readonly string badgeAnimationId = $"BadgeAnimation_{Guid.NewGuid()}";
        /// <summary>
        /// Holds the result of the last UpdateCount; it stays false until Count or DisplayWhenZero
        /// first changes, because the constructor does not call UpdateCount.
        /// </summary>
        private bool badgeIsVisible;

        private void UpdatePlayCounterAnimation()
        {
            if (!badgeIsVisible)
            {
                return;
            }

            if (!PlayCounterAnimation)
            {
                this.AbortAnimation(badgeAnimationId);
                return;
            }

            // Both child animations span the whole cycle in parallel, so the pulse grows from
            // scale 1 to 2 while fading from opacity 0.5 to 0.
            var scaleAnimation = new Animation(v => ControlAnimatedBackground.Scale = v, 1, 2, Easing.CubicInOut);
            var opacityAnimation = new Animation(v => ControlAnimatedBackground.Opacity = v, 0.5, 0, Easing.CubicInOut);

            var parentAnimation = new Animation();

            parentAnimation.Add(0, 1, scaleAnimation);
            parentAnimation.Add(0, 1, opacityAnimation);

            // Each cycle lasts 2000 ms and repeat always returns true, so it loops until aborted;
            // the finished callback puts back opacity 0.5 and scale 1.
            parentAnimation.Commit(
                this,
                badgeAnimationId,
                length: 2000,
                repeat: () => true,
                finished: (v, c) =>
                {
                    ControlAnimatedBackground.Opacity = 0.5;
                    ControlAnimatedBackground.Scale = 1;
                });
        }

        private void UpdateCount()
        {
            // Negative counts are always hidden. Zero shows only when DisplayWhenZero is true:
            // Count 0 with the flag false hides the badge, and with it true shows "0".
            badgeIsVisible = DisplayWhenZero ? Count >= 0 : Count > 0;
            ControlBackground.IsVisible = badgeIsVisible;
            ControlAnimatedBackground.IsVisible = badgeIsVisible;
            ControlLabel.IsVisible = badgeIsVisible;
            ControlLabel.Text = Count.ToString();
        }
    }
}
