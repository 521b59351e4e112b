/*
 * Xamarin.Forms content view whose constructor builds the layout declared in its paired XAML.
 */
using Xamarin.Forms;

namespace DalleVik.Portable.Pages.CommunityTab
{
    public partial class EventActivityListItemDetailsView : ContentView
    {
        public EventActivityListItemDetailsView()
        {
            InitializeComponent();
        }
    }
}
