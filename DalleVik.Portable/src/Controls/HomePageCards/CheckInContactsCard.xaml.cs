/*
 * Code-behind for a HomePageCard subclass whose layout is defined in XAML compiled at build time.
 */
using FFImageLoading.Svg.Forms;
using DalleVik.Portable.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Controls.HomePageCards
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CheckInContactsCard : HomePageCard
    {
        public CheckInContactsCard() : base()
        {
            // Builds the XAML-declared children; named XAML elements are unset until this call
            // runs.
            InitializeComponent();
        }
    }
}
