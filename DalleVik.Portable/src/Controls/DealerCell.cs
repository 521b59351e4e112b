/*
 * A list cell whose view is a DealerWidgetControl, with its availability shown unless the
 * constructor receives false.
 */
using Lottie.Forms;
using DalleVik.Portable.Controls.Widgets;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace DalleVik.Portable.Controls
{
    public class DealerCell : ViewCell
    {
        public DealerCell(bool shouldShowAvailability = true)
        {
            View = new DealerWidgetControl
            {
                IsAvailabilityVisible = shouldShowAvailability,
            };
        }
    }
}
