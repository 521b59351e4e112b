/*
 * Adds a tap recognizer to the attached view; each tap moves focus to TargetElement.
 */
using System;
using Xamarin.Forms;

namespace DalleVik.Portable.Behaviors
{
    public class FocusWhenTappedBehavior : BehaviorBase<View>
    {
        View control;

        public static readonly BindableProperty TargetElementProperty =
            BindableProperty.Create(nameof(TargetElement), typeof(InputView), typeof(FocusWhenTappedBehavior), null);

        public InputView TargetElement
        {
            get { return (InputView)GetValue(TargetElementProperty); }
            set { SetValue(TargetElementProperty, value); }
        }

        protected override void OnAttachedTo(View bindable)
        {
            var gestureRecognizer = new TapGestureRecognizer();
            gestureRecognizer.Tapped += TappedHandler;
            // The view is kept so that detaching can reach its recognizers.
            control = bindable;
            control.GestureRecognizers.Add(gestureRecognizer);
        }

        protected override void OnDetachingFrom(View bindable)
        {
            // Removes every recognizer on the view, including ones that this behavior did not add.
            control.GestureRecognizers.Clear();
            control = null;
        }

        void TappedHandler(object sender, EventArgs e)
        {
            // TargetElement has to be set before the first tap.
            TargetElement.Focus();
        }
    }
}
