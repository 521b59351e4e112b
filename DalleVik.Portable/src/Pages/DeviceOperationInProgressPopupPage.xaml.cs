/*
 * Code-behind for a XAML-defined page compiled at build time; its constructor only builds the view
 * from markup.
 */
using DalleVik.Portable.PageModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceOperationInProgressPopupPage
    {
        public DeviceOperationInProgressPopupPage()
        {
            InitializeComponent();
        }
    }
}
