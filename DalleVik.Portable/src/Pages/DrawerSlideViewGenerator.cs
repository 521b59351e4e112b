using DalleVik.Portable.Controls;
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    public static class DrawerSlideViewGenerator
    {
        /// <summary>
        /// A drawer that expands in place to show the given view.
        /// </summary>
        public static DrawerSlideView CreateDrawerSlideView(View content)
        {
            return new DrawerSlideView(DrawerAnimationType.Expand) { ContentTemplate = new DataTemplate(() => content) };
        }
    }
}
