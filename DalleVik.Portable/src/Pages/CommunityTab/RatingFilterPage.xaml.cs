/*
 * Page whose constructor only loads its XAML layout and sets no BindingContext.
 */
using Xamarin.Forms;

namespace DalleVik.Portable.Pages.CommunityTab
{
    public partial class RatingFilterPage : ContentPage
    {
        public RatingFilterPage()
        {
            InitializeComponent();
        }
    }
}
