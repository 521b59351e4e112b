/*
 * Page with build-time compiled XAML that hands its page model to PageBase, then loads its layout.
 */
#nullable enable
using DalleVik.Portable.I18n;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.CommunityToolkit.Converters;
using DalleVik.Portable.Controls;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MaintLogPage : PageBase
    {
        public MaintLogPage(PageModels.MaintLogPageModel pageModel) : base(pageModel)
        {
            // Runs after the base constructor, so PageBase already holds the page model before any
            // XAML element exists.
            InitializeComponent();
        }
    }
}
