/*
 * Code-behind page whose constructor loads its XAML-defined layout through InitializeComponent.
 */
namespace DalleVik.Portable.Pages
{
    public partial class CommunityPreviewPostPage : PageBase
    {
        public CommunityPreviewPostPage()
        {
            InitializeComponent();
        }
    }
}
