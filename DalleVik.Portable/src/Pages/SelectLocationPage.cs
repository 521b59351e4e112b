/*
 * Xamarin.Forms content page whose constructor only builds the page through InitializeComponent.
 */
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    public partial class SelectLocationPage : ContentPage
    {
        public SelectLocationPage()
        {
            InitializeComponent();
        }
    }
}
