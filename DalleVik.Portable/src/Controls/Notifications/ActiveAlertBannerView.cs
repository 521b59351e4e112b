using DalleVik.Portable.Services;
using Xamarin.Forms;

namespace DalleVik.Portable.Controls.Notifications
{
    /// <summary>
    /// Banner of the selected vehicle's active alert: its text, tapping runs the alert's action and
    /// the close button dismisses it. It shows only while there is an alert text, and reports its
    /// height in ViewHeight.
    /// </summary>
    public class ActiveAlertBannerView : ContentView
    {
        public static readonly BindableProperty ViewHeightProperty =
            BindableProperty.Create(nameof(ViewHeight), typeof(double), typeof(ActiveAlertBannerView), 0d, BindingMode.OneWayToSource);

        static readonly BindableProperty AlertTextProperty = BindableProperty.Create("AlertText", typeof(string), typeof(ActiveAlertBannerView), null,
            propertyChanged: (b, o, n) => ((ActiveAlertBannerView)b).IsVisible = !string.IsNullOrEmpty((string)n));

        public double ViewHeight
        {
            get => (double)GetValue(ViewHeightProperty);
            set => SetValue(ViewHeightProperty, value);
        }

        public ActiveAlertBannerView()
        {
            var alertState = AppIoC.Resolve<IActiveAlertStateService>();
            var text = new Label { TextColor = Color.White, VerticalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.FillAndExpand };
            text.SetBinding(Label.TextProperty, nameof(IActiveAlertStateService.ActiveAlertNotificationText));
            var close = new Button { Text = "\u2715", TextColor = Color.White, BackgroundColor = Color.Transparent, WidthRequest = 44 };
            close.SetBinding(Button.CommandProperty, nameof(IActiveAlertStateService.DismissActiveAlertCommand));
            close.SetBinding(IsVisibleProperty, nameof(IActiveAlertStateService.IsActiveAlertDismissable));
            var layout = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(16, 8), BackgroundColor = ColorPalette.Red, Children = { text, close } };
            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(IActiveAlertStateService.ActiveAlertTappedCommand));
            layout.GestureRecognizers.Add(tap);
            Content = layout;
            // The view's own IsVisible and ViewHeight stay free for a page to bind OneWayToSource
            // against its page model, so only the content takes the service as its context.
            layout.BindingContext = alertState;
            IsVisible = false;
            SetBinding(AlertTextProperty, new Binding(nameof(IActiveAlertStateService.ActiveAlertNotificationText), source: alertState));
            SizeChanged += (s, e) => ViewHeight = Height;
        }
    }
}
