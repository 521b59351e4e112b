// Stand-in for Lottie.Forms.AnimationView: a plain view holding the animation settings; with no screen, nothing is played.
using Xamarin.Forms;

namespace Lottie.Forms
{
    public enum RepeatMode
    {
        Reverse = 2,
    }

    public class AnimationView : View
    {
        public static readonly BindableProperty AnimationProperty = BindableProperty.Create(nameof(Animation), typeof(object), typeof(AnimationView));
        public static readonly BindableProperty AutoPlayProperty = BindableProperty.Create(nameof(AutoPlay), typeof(bool), typeof(AnimationView), true);
        public static readonly BindableProperty CacheCompositionProperty = BindableProperty.Create(nameof(CacheComposition), typeof(bool), typeof(AnimationView), true);
        public static readonly BindableProperty RepeatModeProperty = BindableProperty.Create(nameof(RepeatMode), typeof(RepeatMode), typeof(AnimationView));

        public object Animation { get => GetValue(AnimationProperty); set => SetValue(AnimationProperty, value); }
        public bool AutoPlay { get => (bool)GetValue(AutoPlayProperty); set => SetValue(AutoPlayProperty, value); }
        public bool CacheComposition { get => (bool)GetValue(CacheCompositionProperty); set => SetValue(CacheCompositionProperty, value); }
        public RepeatMode RepeatMode { get => (RepeatMode)GetValue(RepeatModeProperty); set => SetValue(RepeatModeProperty, value); }
    }
}
