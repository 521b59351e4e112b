/*
 * Hosts the active ride details grid, whose XAML is skipped at build time and parsed at runtime.
 */
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class ActiveRideDetailsView : Grid
    {
        public ActiveRideDetailsView()
        {
            InitializeComponent();
        }
    }
}
