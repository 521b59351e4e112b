/*
 * Home page card control whose layout is compiled from its XAML markup at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.HomePageCards.RideCommandPlus;

namespace DalleVik.Portable.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RideCommandPlusCard : HomePageCard
    {
        public RideCommandPlusCard()
        {
            // Builds the child elements declared in the XAML; without this call the card stays
            // empty.
            InitializeComponent();
        }
    }
}
