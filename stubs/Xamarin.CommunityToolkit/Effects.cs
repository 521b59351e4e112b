// Stand-in for the Xamarin.CommunityToolkit effects the XAML sets (touch, shadow, corner radius, icon tint): their attached properties only, as there is no native view to change.
using System.Windows.Input;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Effects
{
    public static class TouchEffect
    {
        public static readonly BindableProperty NativeAnimationProperty = BindableProperty.CreateAttached("NativeAnimation", typeof(bool), typeof(TouchEffect), false);
        /// <summary>
        /// Setting a command here never runs it, as no touch is handled; the toolkit's TouchEffect
        /// executes it when a touch completes.
        /// </summary>
        public static readonly BindableProperty CommandProperty = BindableProperty.CreateAttached("Command", typeof(ICommand), typeof(TouchEffect), null);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.CreateAttached("CommandParameter", typeof(object), typeof(TouchEffect), null);

        public static bool GetNativeAnimation(BindableObject b) => (bool)b.GetValue(NativeAnimationProperty);
        public static void SetNativeAnimation(BindableObject b, bool value) => b.SetValue(NativeAnimationProperty, value);
        public static ICommand GetCommand(BindableObject b) => (ICommand)b.GetValue(CommandProperty);
        public static void SetCommand(BindableObject b, ICommand value) => b.SetValue(CommandProperty, value);
        public static object GetCommandParameter(BindableObject b) => b.GetValue(CommandParameterProperty);
        public static void SetCommandParameter(BindableObject b, object value) => b.SetValue(CommandParameterProperty, value);
    }

    public static class ShadowEffect
    {
        public static readonly BindableProperty ColorProperty = BindableProperty.CreateAttached("Color", typeof(Color), typeof(ShadowEffect), Color.Default);
        public static readonly BindableProperty OpacityProperty = BindableProperty.CreateAttached("Opacity", typeof(double), typeof(ShadowEffect), -1d);
        public static readonly BindableProperty RadiusProperty = BindableProperty.CreateAttached("Radius", typeof(double), typeof(ShadowEffect), -1d);
        public static readonly BindableProperty OffsetXProperty = BindableProperty.CreateAttached("OffsetX", typeof(double), typeof(ShadowEffect), 0d);
        public static readonly BindableProperty OffsetYProperty = BindableProperty.CreateAttached("OffsetY", typeof(double), typeof(ShadowEffect), 0d);

        public static Color GetColor(BindableObject b) => (Color)b.GetValue(ColorProperty);
        public static void SetColor(BindableObject b, Color value) => b.SetValue(ColorProperty, value);
        public static double GetOpacity(BindableObject b) => (double)b.GetValue(OpacityProperty);
        public static void SetOpacity(BindableObject b, double value) => b.SetValue(OpacityProperty, value);
        public static double GetRadius(BindableObject b) => (double)b.GetValue(RadiusProperty);
        public static void SetRadius(BindableObject b, double value) => b.SetValue(RadiusProperty, value);
        public static double GetOffsetX(BindableObject b) => (double)b.GetValue(OffsetXProperty);
        public static void SetOffsetX(BindableObject b, double value) => b.SetValue(OffsetXProperty, value);
        public static double GetOffsetY(BindableObject b) => (double)b.GetValue(OffsetYProperty);
        public static void SetOffsetY(BindableObject b, double value) => b.SetValue(OffsetYProperty, value);
    }

    public static class CornerRadiusEffect
    {
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.CreateAttached("CornerRadius", typeof(CornerRadius), typeof(CornerRadiusEffect), default(CornerRadius));

        public static CornerRadius GetCornerRadius(BindableObject b) => (CornerRadius)b.GetValue(CornerRadiusProperty);
        public static void SetCornerRadius(BindableObject b, CornerRadius value) => b.SetValue(CornerRadiusProperty, value);
    }

    public static class IconTintColorEffect
    {
        public static readonly BindableProperty TintColorProperty = BindableProperty.CreateAttached("TintColor", typeof(Color), typeof(IconTintColorEffect), Color.Default);

        public static Color GetTintColor(BindableObject b) => (Color)b.GetValue(TintColorProperty);
        public static void SetTintColor(BindableObject b, Color value) => b.SetValue(TintColorProperty, value);
    }
}
