/*
 * Builds the page from its XAML, binds it to the page model passed to the constructor, and sets
 * the title from a string resource.
 */
using DalleVik.Portable.PageModels;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;

namespace DalleVik.Portable.Pages
{
    public partial class BulletinsListPage : PageBase
    {
        public BulletinsListPage(BulletinsListPageModel pageModel) : base(pageModel)
        {
            InitializeComponent();
            // Bindings declared in the XAML resolve against this page model.
            BindingContext = pageModel;
            Title = StringResources.RecallsAndBulletinsPageTitle.SkuCasing();
        }
    }
}
