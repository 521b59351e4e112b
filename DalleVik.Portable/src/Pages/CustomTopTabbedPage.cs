using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    /// <summary>
    /// Tabbed page with its tabs on top; it holds the selected tab's indicator colour and whether
    /// its pages can be swiped.
    /// </summary>
    public class CustomTopTabbedPage : TabbedPage
    {
        public static readonly BindableProperty BarIndicatorColorProperty =
            BindableProperty.Create(nameof(BarIndicatorColor), typeof(Color), typeof(CustomTopTabbedPage), Color.White);

        public static readonly BindableProperty SwipeEnabledProperty =
            BindableProperty.Create(nameof(SwipeEnabled), typeof(bool), typeof(CustomTopTabbedPage), true);

        public Color BarIndicatorColor
        {
            get => (Color)GetValue(BarIndicatorColorProperty);
            set => SetValue(BarIndicatorColorProperty, value);
        }

        public bool SwipeEnabled
        {
            get => (bool)GetValue(SwipeEnabledProperty);
            set => SetValue(SwipeEnabledProperty, value);
        }
    }
}
