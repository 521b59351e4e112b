/*
 * Code-behind for a page whose whole layout comes from its XAML, compiled ahead of time; the
 * constructor only loads that XAML, with no logic of its own.
 */
using DalleVik.Portable.Controls;
using DalleVik.Portable.Controls.Buttons;
using DalleVik.Portable.Controls.Notifications;
using DalleVik.Portable.I18n;
using DalleVik.Portable.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddToCollectionPage : PageBase
    {

        public AddToCollectionPage()
        {
            InitializeComponent();
        }
    }
}
