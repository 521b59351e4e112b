/*
 * Presents an image inside a StackLayout that runs a bound command when tapped and can pulse while
 * IsAnimating is true. Bindable properties carry the image source, the command and the animation
 * flag. The IsAnimating setter calls SetAnimationState, which starts RunAnimationPulse only for
 * the Pulse type. The pulse loop and later start requests share safeToRunAgain, so repeated starts
 * do not stack loops. The loop stops at the end of a cycle once IsAnimating turns false.
 */
using System; 
using System.Diagnostics;
using System.Threading.Tasks; 
using System.Windows.Input;
using Xamarin.Forms; 
 
namespace DalleVik.Portable 
{ 
    public enum ButtonAnimationType 
    { 
        Pulse, 
        GlowGreen, 
        GlowRed 
    } 
 
    public class ButtonWithAnimation : StackLayout 
    { 
        /// <summary>
        /// The callback writes the value back through ImageSource, whose equality check returns
        /// early, and pushes it to buttonImage.Source, so values set by binding reach the image.
        /// </summary>
        private static BindableProperty imageSourceProperty = BindableProperty.Create<ButtonWithAnimation, ImageSource>(ctrl => ctrl.ImageSource, default(ImageSource), BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) => 
        { 
            (bindable as ButtonWithAnimation).ImageSource = newValue; 
            (bindable as ButtonWithAnimation).buttonImage.Source = newValue; 
        }); 
 
        private static BindableProperty buttonTappedCommandProperty = BindableProperty.Create<ButtonWithAnimation, ICommand>(p => p.ButtonTappedCommand, default(ICommand), BindingMode.TwoWay); 
        /// <summary>
        /// The callback sends binding-driven changes through the IsAnimating setter, so
        /// SetAnimationState runs even when the value comes from a binding rather than code.
        /// </summary>
        private static BindableProperty isAnimating = BindableProperty.Create<ButtonWithAnimation, bool>(ctrl => ctrl.IsAnimating, false, BindingMode.TwoWay, 
            propertyChanged: (bindable, oldValue, newValue) => 
            { 
                (bindable as ButtonWithAnimation).IsAnimating = newValue; 
            }); 
         
        private Image buttonImage; 
        /// <summary>
        /// This is false while a pulse cycle is in flight. A second RunAnimationPulse call during
        /// that time exits at once instead of starting a parallel loop.
        /// </summary>
        private bool safeToRunAgain; 
 
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] 
        ButtonAnimationType animationType = ButtonAnimationType.Pulse;
        
        public ButtonWithAnimation() 
        { 
            HorizontalOptions = LayoutOptions.Start; 
            VerticalOptions = LayoutOptions.Start; 
            IsAnimating = false; 
            safeToRunAgain = true; 
 
            buttonImage = new Image();
            buttonImage.HorizontalOptions = LayoutOptions.Center; 
            buttonImage.VerticalOptions = LayoutOptions.Center; 
            Children.Add(buttonImage);

            TapGestureRecognizer tapGesture = new TapGestureRecognizer();
            tapGesture.NumberOfTapsRequired = 1;
            // The command gets the control itself as its parameter.
            tapGesture.Tapped += (s, e) =>
            {
                this.ButtonTappedCommand.Execute(this);
            };
            GestureRecognizers.Add(tapGesture);
        }

        public static BindableProperty ImageSourceProperty 
        { 
            get { return imageSourceProperty; } 
        } 
 
        public static BindableProperty IsAnimatingProperty 
        { 
            get { return isAnimating; } 
        } 
 
        public static BindableProperty ButtonTappedCommandProperty 
        { 
            get { return buttonTappedCommandProperty; } 
        } 
 
        public CommandEx ButtonTappedCommand 
        { 
            get 
            { 
                return (CommandEx)GetValue(ButtonTappedCommandProperty); 
            } 
            set 
            { 
                // Assigning the same command again returns early, so OnPropertyChanged fires only
                // on a real change.
                if (ButtonTappedCommand == value) 
                    return; 
 
                SetValue(ButtonTappedCommandProperty, value); 
                OnPropertyChanged("ButtonTappedCommand"); 
            } 
        } 
 
        public ButtonAnimationType AnimationType 
        { 
            get 
            { 
                return animationType; 
            } 
            set 
            { 
                if (animationType == value) 
                    return; 
 
                animationType = value; 
 
                OnPropertyChanged("AnimationType"); 
            } 
        } 
 
        /// <summary>
        /// This is write-only and sizes the inner image, not the surrounding layout, which keeps
        /// its Start options.
        /// </summary>
        public Size ButtonSize 
        { 
            set 
            { 
                buttonImage.WidthRequest = value.Width; 
                buttonImage.HeightRequest = value.Height; 
            } 
        } 
 
        public ImageSource ImageSource 
        { 
            get 
            { 
                return (ImageSource)GetValue(ImageSourceProperty); 
            } 
            set 
            { 
                // Make sure we aren't already set to this image 
                if (ImageSource == value) 
                    return; 
 
                SetValue(ImageSourceProperty, value); 
                OnPropertyChanged("ImageSource"); 
            } 
        } 
 
        public bool IsAnimating 
        { 
            get 
            { 
                return (bool)GetValue(IsAnimatingProperty); 
            } 
            // There is no equality check, so setting true again calls SetAnimationState again; the
            // safeToRunAgain guard keeps it to one running loop.
            set 
            { 
                SetValue(IsAnimatingProperty, value); 
                SetAnimationState(); 
                OnPropertyChanged("IsAnimating"); 
            } 
        }

        /// <summary>
        /// Each cycle fades to 1.0 while scaling to 1.1, then fades to 0.5 while scaling back to
        /// 1.0, each step taking 500 ms, so a cycle lasts about 1 s. IsAnimating is checked only at
        /// the top of the loop, so clearing it mid-cycle lets the current cycle finish.
        /// </summary>
        async void RunAnimationPulse()
        {
            while (IsAnimating && safeToRunAgain)
            {
                safeToRunAgain = false;

                // Animate button
                var task1 = buttonImage.FadeTo(1.0, 500);
                await buttonImage.ScaleTo(1.1, 500);
                var task2 = buttonImage.FadeTo(0.5, 500);
                await buttonImage.ScaleTo(1.0, 500);

                // This blocks for at most 20 ms on the two fades. Each fade was started with the
                // same 500 ms as the scale awaited right after it.
                Task.WaitAll(new Task[] { task1, task2 }, 20);
                safeToRunAgain = true;
            }
        }
 
        /// <summary>
        /// This only starts animations. Stopping depends on the pulse loop seeing IsAnimating
        /// false, and other animation types start nothing.
        /// </summary>
        void SetAnimationState() 
        { 
            if (IsAnimating) 
            { 
                switch(AnimationType) 
                { 
                    case ButtonAnimationType.Pulse: 
                        { 
                            RunAnimationPulse(); 
                        } 
                        break; 
 
                    default: 
                        break; 
                } 
            } 
        } 
    } 
} 
