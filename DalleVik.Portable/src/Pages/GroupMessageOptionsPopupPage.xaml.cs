/*
 * Code-behind for a popup page built from compiled XAML; construction only loads that markup.
 */
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GroupMessageOptionsPopupPage : RGPopupPageBase
    {
        public GroupMessageOptionsPopupPage()
        {
            this.InitializeComponent();
        }
    }
}
