/*
 * Displays an optional image and optional text side by side inside a horizontally centred stack on
 * a coloured background, and exposes bindable properties for a pressed flag and two commands. When
 * Text or Image changes, a static property-changed callback either rebuilds the stack's children
 * or updates the existing child in place. It rebuilds only when a value switches between present
 * and absent. The label and image fields always point at the children currently in the stack, or
 * are null when that child is absent.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace DalleVik.Portable.Controls
{
    public class HoldButton : Xamarin.Forms.ContentView
    {
        private Xamarin.Forms.Label label;
        private Xamarin.Forms.Image image;
        private Xamarin.Forms.StackLayout stack;

        /// <summary>
        /// The stack starts empty, so nothing is visible until Text or Image is first set and its
        /// callback runs LayoutView.
        /// </summary>
        public HoldButton()
        {

            BackgroundColor = ColorPalette.PrimaryAppColor;

            stack = new StackLayout()
            {
                Orientation = Xamarin.Forms.StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                Spacing = 10
            };

            // Assigning the stack as the view's content once lets LayoutView swap children without
            // replacing the content itself.
            base.Content = stack;

        }

        /// <summary>
        /// Pressed defaults to false and uses OneWayToSource, so a binding carries the control's
        /// value to its source rather than the reverse.
        /// </summary>
        private static Xamarin.Forms.BindableProperty pressedProperty = Xamarin.Forms.BindableProperty.Create(propertyName: nameof(Pressed), declaringType: typeof(HoldButton), returnType: typeof(bool), defaultValue: false, defaultBindingMode: BindingMode.OneWayToSource);
        public static Xamarin.Forms.BindableProperty PressedProperty
        {
            get
            {
                return pressedProperty;
            }
        }

        /// <summary>
        /// Defaults to null; OneWay lets a view model supply the command to the control.
        /// </summary>
        private static Xamarin.Forms.BindableProperty pressedCommandProperty = Xamarin.Forms.BindableProperty.Create(propertyName: nameof(PressedCommand), declaringType: typeof(HoldButton), returnType: typeof(ICommand), defaultValue: null, defaultBindingMode: BindingMode.OneWay);
        public static Xamarin.Forms.BindableProperty PressedCommandProperty
        {
            get
            {
                return pressedCommandProperty;
            }
        }

        private static Xamarin.Forms.BindableProperty releasedCommandProperty = Xamarin.Forms.BindableProperty.Create(propertyName: nameof(ReleasedCommand), declaringType: typeof(HoldButton), returnType: typeof(ICommand), defaultValue: null, defaultBindingMode: BindingMode.OneWay);
        public static Xamarin.Forms.BindableProperty ReleasedCommandProperty
        {
            get
            {
                return releasedCommandProperty;
            }
        }

        /// <summary>
        /// The changed callback keeps the displayed image in step with this property.
        /// </summary>
        private static Xamarin.Forms.BindableProperty imageProperty = Xamarin.Forms.BindableProperty.Create(propertyName: nameof(Image), declaringType: typeof(HoldButton), returnType: typeof(ImageSource), defaultValue: null, defaultBindingMode: BindingMode.OneWay, propertyChanged: HandleImageChangedDelegate);
        public static Xamarin.Forms.BindableProperty ImageProperty
        {
            get
            {
                return imageProperty;
            }
        }

        /// <summary>
        /// The changed callback keeps the displayed label in step with this property.
        /// </summary>
        private static Xamarin.Forms.BindableProperty textProperty = Xamarin.Forms.BindableProperty.Create(propertyName: nameof(Text), declaringType: typeof(HoldButton), returnType: typeof(string), defaultValue: null, defaultBindingMode: BindingMode.OneWay, propertyChanged: HandleTextChangedDelegate);
        public static Xamarin.Forms.BindableProperty TextProperty
        {
            get
            {
                return textProperty;
            }
        }

        public bool Pressed
        {
            get { return (bool)GetValue(PressedProperty); }
            set
            {
                // The equality guard skips SetValue and the extra notification when the value is
                // unchanged.
                if (Pressed == value)
                    return;

                SetValue(PressedProperty, value);
                OnPropertyChanged(nameof(Pressed));
            }
        }

        public CommandEx PressedCommand
        {
            get { return (CommandEx)GetValue(PressedCommandProperty); }
            set
            {
                if (object.Equals(PressedCommand, value))
                    return;

                SetValue(PressedCommandProperty, value);
                OnPropertyChanged(nameof(PressedCommand));
            }
        }

        public CommandEx ReleasedCommand
        {
            get { return (CommandEx)GetValue(ReleasedCommandProperty); }
            set
            {
                if (object.Equals(ReleasedCommand, value))
                    return;

                SetValue(ReleasedCommandProperty, value);
                OnPropertyChanged(nameof(ReleasedCommand));
            }
        }
        public ImageSource Image
        {
            get { return (ImageSource)GetValue(ImageProperty); }
            set
            {
                if (object.Equals(Image, value))
                    return;

                SetValue(ImageProperty, value);
                OnPropertyChanged(nameof(Image));
            }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set
            {
                // string.Equals compares ordinally and treats null and "" as different values, so
                // switching between them still reaches SetValue.
                if (string.Equals(Text, value))
                    return;

                SetValue(TextProperty, value);
                OnPropertyChanged(nameof(Text));
            }
        }

        /// <summary>
        /// Runs after the new value is stored, so LayoutView reads the updated Text. For example,
        /// null to "Go" changes emptiness and triggers a full rebuild, while "Go" to "Stop" keeps
        /// the same Label and only replaces its text.
        /// </summary>
        private static void HandleTextChangedDelegate(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as HoldButton;
            if (control is null)
                return;

            var oldText = oldValue as string;
            var newText = newValue as string;
            // Emptiness decides whether a label child must be added or removed, which requires
            // rebuilding the stack.
            if (string.IsNullOrEmpty(oldText) != string.IsNullOrEmpty(newText))
            {
                 control.LayoutView();
                return;
            }

            control.label.Text = newText;

        }

        private static void HandleImageChangedDelegate(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as HoldButton;
            if (control is null)
                return;

            var oldimage = oldValue as ImageSource;
            var newimage = newValue as ImageSource;
            // Going from null to a source or from a source to null adds or removes the Image
            // child, so the stack is rebuilt. Otherwise only the Source of the existing image
            // changes.
            if ((oldimage == null) != (newimage == null))
            {
                control.LayoutView();
                return;
            }

            control.image.Source = newimage;

        }

        /// <summary>
        /// Clears every child and both fields before rebuilding, so stale references never outlive
        /// their removal. The image is added before the label, which puts it on the left in the
        /// horizontal stack.
        /// </summary>
        private void LayoutView()
        {
            stack.Children.Clear();
            image = null;
            label = null;

            // With neither text nor image, the stack stays empty and both fields stay null.
            if (string.IsNullOrEmpty(Text) && Image == null )
                return;

            if (Image != null)
            {
                // The image is fixed at 100 wide and 72 high; AspectFit scales the source to fit
                // inside that box without cropping.
                image = new Image()
                {
                    Source = Image,
                    HeightRequest = 72,
                    WidthRequest = 100,
                    Aspect = Aspect.AspectFit,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };

                stack.Children.Add(image);
            }

            if (!string.IsNullOrEmpty(Text))
            {
                // The label gets a fixed width of 110 and centred text.
                label = new Label()
                {
                    Text = Text,
                    FontSize = 54,
                    FontFamily = CustomFontFamily.DefaultButton,
                    TextColor = ColorPalette.White,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    WidthRequest = 110,
                    HorizontalTextAlignment = TextAlignment.Center,
                    TranslationY = Device.RuntimePlatform == Device.iOS ? 3 : 0
                };

                stack.Children.Add(label);
            }

            // With both children present, the image is aligned to End and the label to Start, so
            // the pair sits together around the centre with the stack's 10-unit spacing between
            // them.
            if (!string.IsNullOrEmpty(Text) && Image != null)
            {
                image.HorizontalOptions = LayoutOptions.End;
                label.HorizontalOptions = LayoutOptions.Start;
            }
        }
    }
}
