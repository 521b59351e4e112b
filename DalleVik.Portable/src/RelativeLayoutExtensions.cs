/*
 * Places a view in a RelativeLayout to the right of a sibling, offset by a padding gap and
 * top-aligned with it.
 */
using Xamarin.Forms;

namespace DalleVik.Portable
{
    public static class RelativeLayoutExtensions
    {
        public static void AddToRightOf(this RelativeLayout.IRelativeList<View> list, View view, View siblingView, double pad)
        {
            list.Add(view, Xamarin.Forms.Constraint.RelativeToView(siblingView, (parent, sibling) =>
            {
                Rectangle Bounds = sibling.Bounds;
                // X is the sibling's right edge plus pad; a right edge of 100 with pad 8 gives
                // 108.
                return (Bounds.Right + pad);
            }), Xamarin.Forms.Constraint.RelativeToView(siblingView, (parent, sibling) =>
            {
                return sibling.Y;
            }), null, null);
        }
    }
}
