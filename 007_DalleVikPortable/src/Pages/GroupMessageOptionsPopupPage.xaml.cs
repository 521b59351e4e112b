using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlFilePath("Pages/Popups/GroupMessageOptionsPopupPage.xaml")]
    public partial class GroupMessageOptionsPopupPage : RGPopupPageBase
    {
        /// <summary>
        /// Compiled bindings expect a GroupMessageOptionsPopupPageModel as the BindingContext.
        /// </summary>
        public GroupMessageOptionsPopupPage()
        {
            this.InitializeComponent();
        }
    }
}
