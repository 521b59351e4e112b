/*
 * Lays out a horizontal row whose label expands over the free width and pushes the chevron to the
 * end. Text and Command are bound from the control itself, so values set later still take effect.
 * The tap passes no command parameter.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace DalleVik.Portable.Controls.MoreTab
{
    /// <summary>
    /// Row of the More tab's external links: its text and a chevron; tapping it runs Command.
    /// </summary>
    public class MoreTabExternalLink : ContentView
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(MoreTabExternalLink));

        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(MoreTabExternalLink));

        public MoreTabExternalLink()
        {
            var label = new Label { VerticalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.FillAndExpand };
            label.SetBinding(Label.TextProperty, new Binding(nameof(Text), source: this));
            // Padding of 15 on every side gives the row its height around the label and chevron.
            Content = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(15), Children = { label, new ChevronImage(LayoutOptions.End) } };
            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(nameof(Command), source: this));
            GestureRecognizers.Add(tap);
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }
    }
}
