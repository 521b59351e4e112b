/*
 * Stacks two BoxViews with the same corner shape. The fill is inset by a one-unit margin, so the
 * border box shows as a thin outline around it. Both boxes pass touches through.
 */
using Xamarin.Forms;

namespace DalleVik.Portable
{
    /// <summary>
    /// A filled box whose chosen corners are rounded, drawn over a border box of the same shape.
    /// </summary>
    public class BackgroundWithRoundedCorners : Grid
    {
        readonly BoxView border;
        readonly BoxView fill;

        public BackgroundWithRoundedCorners(Color color, bool topLeft, bool topRight, bool bottomLeft, bool bottomRight,
            Color? borderColor = null, double cornerRadius = 5)
        {
            // CornerRadius takes top-left, top-right, bottom-left, bottom-right; only topLeft and
            // topRight at radius 5 give (5, 5, 0, 0).
            var corners = new CornerRadius(topLeft ? cornerRadius : 0, topRight ? cornerRadius : 0,
                bottomLeft ? cornerRadius : 0, bottomRight ? cornerRadius : 0);
            Padding = 0;
            border = new BoxView { CornerRadius = corners, InputTransparent = true };
            fill = new BoxView { CornerRadius = corners, Margin = 1, InputTransparent = true };
            Children.Add(border);
            Children.Add(fill);
            // With no border color the border matches the fill, so no outline shows.
            UpdateColors(color, borderColor ?? color);
        }

        public void UpdateColors(Color color, Color borderColor)
        {
            fill.Color = color;
            border.Color = borderColor;
        }
    }
}
