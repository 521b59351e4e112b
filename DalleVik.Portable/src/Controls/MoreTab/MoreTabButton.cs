/*
 * Builds its visuals once, binding the image, label and tap gesture to its own bindable properties
 * with source: this. Text, Source, Command and CommandParameter can therefore change after
 * construction and the tile follows. The whole frame is the tap target.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace DalleVik.Portable.Controls.MoreTab
{
    /// <summary>
    /// Tile of the More tab: an icon over a caption; tapping it runs Command with CommandParameter.
    /// </summary>
    public class MoreTabButton : Frame
    {
        /// <summary>
        /// All four properties default to null; with no Command, a tap does nothing.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(MoreTabButton));

        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(MoreTabButton));

        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(MoreTabButton));

        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(MoreTabButton));

        public MoreTabButton()
        {
            HasShadow = false;
            BackgroundColor = Color.White;
            var image = new Image { HeightRequest = 32, HorizontalOptions = LayoutOptions.Center };
            // Binding to the control itself rather than to BindingContext keeps these internal
            // bindings apart from whatever context the page gives the tile.
            image.SetBinding(Image.SourceProperty, new Binding(nameof(Source), source: this));
            var label = new Label { HorizontalTextAlignment = TextAlignment.Center };
            label.SetBinding(Label.TextProperty, new Binding(nameof(Text), source: this));
            Content = new StackLayout { Spacing = 8, Children = { image, label } };
            var tap = new TapGestureRecognizer();
            // Command and CommandParameter reach the gesture through bindings, so values assigned
            // after construction still apply when the tile is tapped.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(nameof(Command), source: this));
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding(nameof(CommandParameter), source: this));
            GestureRecognizers.Add(tap);
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public ImageSource Source
        {
            get => (ImageSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }
    }
}
