/*
 * Adds a named NavigationPage subclass that simply hands its root page to the base constructor.
 */
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    public class MapNavigationPage : NavigationPage
    {
        public MapNavigationPage(Page root) : base(root)
        {
        }
    }
}
