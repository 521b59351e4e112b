/*
 * A StackLayout whose content comes from its paired XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Controls
{
    public partial class GarageOffBrandItemView : StackLayout
    {
        public GarageOffBrandItemView ()
        {
            // Builds the child views declared in XAML; named elements are null before this.
            InitializeComponent ();
        }
    }
}
