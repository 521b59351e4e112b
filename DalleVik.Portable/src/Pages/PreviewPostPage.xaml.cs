/*
 * Content page code-behind: constructing it only loads its XAML layout, which is compiled at build
 * time.
 */
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PreviewPostPage : Xamarin.Forms.ContentPage
    {
        public PreviewPostPage()
        {
            InitializeComponent();
        }
    }
}
