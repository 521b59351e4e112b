/*
 * Code-behind for a home page card whose layout comes from XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NextServiceCard : HomePageCard
    {
        public NextServiceCard()
        {
            // Builds the card's child views from the XAML markup.
            InitializeComponent();
        }
    }
}
