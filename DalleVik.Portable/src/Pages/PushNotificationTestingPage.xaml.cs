/*
 * Xamarin.Forms page that only loads its XAML layout and sets no binding context.
 */
using DalleVik.Portable.PageModels;
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    public partial class PushNotificationTestingPage : ContentPage
    {
        public PushNotificationTestingPage()
        {
            InitializeComponent();
        }
    }
}
