/*
 * Defines a Xamarin.Forms page, with its XAML compiled ahead of time, that stores the page model
 * passed to its constructor.
 */
using DalleVik.Portable.PageModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RCPRiderInformationPage : PageBase
    {
        /// <summary>
        /// Set only in the constructor; readonly keeps it from being replaced afterwards.
        /// </summary>
        readonly RCPRiderInformationPageModel pageModel;

        public RCPRiderInformationPage(RCPRiderInformationPageModel pageModel)
		{
            this.pageModel = pageModel;
			InitializeComponent();
		}

    }
}
