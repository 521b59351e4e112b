/*
 * A Frame that holds a bindable dashed-border colour, black by default; the property has no change
 * callback, so this class itself does nothing when the colour changes.
 */
using Xamarin.Forms;

namespace DalleVik.Portable.Controls
{
    public class DashedFrame : Frame
    {
        public static readonly BindableProperty DashedBorderColorProperty = BindableProperty.Create(nameof(DashedBorderColor), typeof(Color), typeof(DashedFrame), Color.Black, propertyChanged: null);

        public Color DashedBorderColor
        {
            get => (Color)GetValue(DashedBorderColorProperty);
            set
            {
                // An equal colour returns early, so no change notification is raised.
                if (DashedBorderColor == value)
                {
                    return;
                }

                SetValue(DashedBorderColorProperty, value);

                OnPropertyChanged(nameof(DashedBorderColor));

            }
        }

        public DashedFrame() : base()
        {

        }
    }
}
