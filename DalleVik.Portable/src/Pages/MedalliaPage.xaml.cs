/*
 * Xamarin.Forms page that loads its XAML layout and binds it to the supplied page model.
 */
using Xamarin.Forms;
using DalleVik.Portable.PageModels;

namespace DalleVik.Portable.Pages
{
    public partial class MedalliaPage : ContentPage
    {
        public MedalliaPage(MedalliaPageModel pageModel)
        {
            InitializeComponent();

            BindingContext = pageModel;
        }
    }
}
