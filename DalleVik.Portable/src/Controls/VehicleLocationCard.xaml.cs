/*
 * Runs a repeating pulse on ControlAnimatedBackground, scaling 0 to 3 while fading 0.5 to 0 every
 * 1500 ms. It starts when the card is built, is aborted when the card loses its parent, and
 * restarts on reattachment. Image load failures are logged at debug level.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


using Splat;

namespace DalleVik.Portable.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VehicleLocationCard : HomePageCard, IEnableLogger
    {
        /// <summary>
        /// A GUID makes the handle name unique to each card, so abort and running checks touch only
        /// this card's pulse.
        /// </summary>
        readonly string badgeAnimationId = $"BadgeAnimation_{Guid.NewGuid()}";

        public VehicleLocationCard()
        {
            InitializeComponent();

            UpdatePlayCounterAnimation();
        }

        
        void UpdatePlayCounterAnimation()
        {
            var scaleAnimation = new Animation(v => ControlAnimatedBackground.Scale = v, 0, 3, Easing.CubicInOut);
            var fadeAnimation = new Animation(v => ControlAnimatedBackground.Opacity = v, 0.5, 0, Easing.CubicInOut);

            var parentAnimation = new Animation();
            // Both children span the whole 0–1 range, so scaling and fading run together.
            parentAnimation.Add(0, 1, scaleAnimation);
            parentAnimation.Add(0, 1, fadeAnimation);

            // The pulse repeats while the card has a parent.
            parentAnimation.Commit(this, badgeAnimationId, length: 1500, repeat:() => true, finished: (v, c) => {
                // This runs once the animation ends, such as after an abort, and restores opacity
                // 0.5 and scale 1.
                ControlAnimatedBackground.Opacity = 0.5;
                ControlAnimatedBackground.Scale = 1;
            });
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();

            if (Parent == null)
                this.AbortAnimation(badgeAnimationId);
            else if (!this.AnimationIsRunning(badgeAnimationId))
                UpdatePlayCounterAnimation();
        }

        void VehicleLocationImage_Error(object sender, FFImageLoading.Forms.CachedImageEvents.ErrorEventArgs e)
        {
            // With null event args, the null-conditional logs null instead of throwing.
            this.Log().Debug("Failed to load vehicle location image", new object[] { e?.Exception });
        }
    }
}
