/*
 * A card control, derived from HomePageCard, whose XAML is compiled ahead and loaded by its
 * constructor.
 */
using DalleVik.Portable.Effects;
using DalleVik.Portable.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RidesCard : HomePageCard
    {
        public RidesCard()
        {
            // The XAML-generated InitializeComponent builds the card's markup elements; without it
            // they are never created.
            InitializeComponent();
        }
    }
}
