/*
 * Snaps the values of a range slider to whole numbers in its property-change handler, raising a
 * zero bound to 1, and flashes a frame from white to light gray when it is tapped.
 */
using System;
using Xamarin.Forms.Xaml;

using System.ComponentModel;
using RangeSelection;
using Sharpnado.Presentation.Forms.Helpers;

using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    public partial class ExploreLengthFilterPage : PageBase
    {
        public ExploreLengthFilterPage()
        {
            InitializeComponent();
        }

        void Slider_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender.GetType() != typeof(RangeSlider))
                return;

            var slider = (RangeSlider)sender;
            // For example, a lower value of 2.6 becomes 3 and 0 becomes 1; Math.Round rounds
            // midpoints to even, so 2.5 becomes 2.
            slider.LowerValue = slider.LowerValue != 0 ? RoundValue(slider.LowerValue) : 1;
            slider.UpperValue = slider.UpperValue != 0 ? RoundValue(slider.UpperValue) : 1;

        }

        double RoundValue(double value)
        {
            return Math.Round(value / 1.0) * 1.0;
        }

        async void TapGestureRecognizer_Tapped(System.Object sender, System.EventArgs e)
        {
            const uint animTime = 250;

            await BorderFrame.ColorTo(Color.White, Color.LightGray,
                c =>
                {
                    BorderFrame.BackgroundColor = c;
                }, animTime);

            // The animation ends on light gray, so white is restored once it completes.
            BorderFrame.BackgroundColor = Color.White;
        }
    }
}
