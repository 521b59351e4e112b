/*
 * Loads its XAML-defined layout through InitializeComponent and adds nothing else.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    public partial class TopTabContentPage2 : ContentPage
    {
        public TopTabContentPage2()
        {
            InitializeComponent();
        }

    }
}
