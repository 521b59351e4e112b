/*
 * A Xamarin.Forms Grid view whose contents InitializeComponent builds when constructed.
 */
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    public partial class EventDetailsView : Grid
    {
        public EventDetailsView()
        {
            this.InitializeComponent();
        }
    }
}
