/*
 * Builds a tappable icon-and-label control on a Grid whose image, label and tap action come from
 * three bindable properties backed by static fields and exposed through static getters. The
 * constructor loads the XAML and makes the control its own binding context, so the markup's
 * bindings read these properties. FadeAndTapCommand briefly dims the image and label, restores
 * them, and only then runs the caller-supplied TappedCommand.
 */
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BorderlessLabelIconButton : Grid
    {
        private static readonly BindableProperty iconSourceProperty = BindableProperty.Create(nameof(IconSource), typeof(string), typeof(BorderlessLabelIconButton));

        private static readonly BindableProperty labelTextProperty = BindableProperty.Create(nameof(LabelText), typeof(string), typeof(BorderlessLabelIconButton));

        private static readonly BindableProperty tappedCommandProperty = BindableProperty.Create(nameof(TappedCommand), typeof(CommandEx), typeof(BorderlessLabelIconButton));


        public BorderlessLabelIconButton()
        {
            InitializeComponent();

            // Replaces any inherited binding context, so bindings inside this control's markup
            // resolve against its own properties rather than the parent page's view model.
            BindingContext = this;
        }


        public static BindableProperty IconSourceProperty => iconSourceProperty;

        public static BindableProperty LabelTextProperty => labelTextProperty;

        public static BindableProperty TappedCommandProperty => tappedCommandProperty;

        public string IconSource
        {
            get => (string)GetValue(IconSourceProperty);
            set
            {
                // An equal value returns before SetValue, so reassigning the same text raises no
                // extra property-changed notification.
                if (string.Equals(IconSource, value))
                {
                    return;
                }

                SetValue(IconSourceProperty, value);

                OnPropertyChanged();
            }
        }

        public string LabelText
        {
            get => (string)GetValue(LabelTextProperty);
            set
            {
                if (string.Equals(LabelText, value))
                {
                    return;
                }

                SetValue(LabelTextProperty, value);

                OnPropertyChanged();
            }
        }

        public CommandEx TappedCommand
        {
            get => (CommandEx)GetValue(TappedCommandProperty);
            set
            {
                if (Equals(TappedCommand, value))
                {
                    return;
                }

                SetValue(TappedCommandProperty, value);

                OnPropertyChanged();
            }
        }

        public CommandEx FadeAndTapCommand
        {
            get
            {
                // Each read of the property builds a new command around this local function, so it
                // always reads the current TappedCommand when run.
                async Task executeAsync()
                {
                    // WhenAny resumes as soon as the first of the two 100 ms fades finishes (image
                    // to 0.3, label to 0.7), so the restore step may begin before the other fade
                    // has ended.
                    await Task.WhenAny(PrimaryImage.FadeTo(0.3, 100), PrimaryLabel.FadeTo(0.7, 100));
                    await Task.WhenAny(PrimaryImage.FadeTo(1, 100), PrimaryLabel.FadeTo(1, 100));
                    // Runs only after the fade-back, with a null parameter; if no TappedCommand is
                    // set, the tap only animates.
                    TappedCommand?.Execute(null);
                }

                return new CommandEx(executeAsync);
            }
        }
    }
}
