/*
 * Summary stack for an active ride, with its XAML compiled at build time; ActiveRideDrawerView
 * uses it as the drawer summary.
 */
using DalleVik.Portable.Controls;
using DalleVik.Portable.Converters;
using Xamarin.Forms;
using DalleVik.Portable.Models;
using DalleVik.Portable.I18n;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActiveRideSummaryView : StackLayout
    {
        public ActiveRideSummaryView()
        {
            InitializeComponent();
        }
    }
}
