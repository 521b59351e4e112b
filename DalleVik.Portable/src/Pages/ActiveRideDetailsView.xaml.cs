/*
 * Grid-based view whose content is declared in its paired XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    public partial class ActiveRideDetailsView : Grid
    {
        public ActiveRideDetailsView()
        {
            // Builds the XAML-declared children, which exist only after this call.
            InitializeComponent();
        }
    }
}
