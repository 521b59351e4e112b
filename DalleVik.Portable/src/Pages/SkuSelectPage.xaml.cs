/*
 * A page whose visual tree is declared in XAML and compiled ahead of time, with PageBase supplying
 * its shared page behaviour.
 */
using DalleVik.Portable.Effects;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.PageModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Fingerprint;
using DalleVik.Portable.Services;
using FFImageLoading.Forms;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SkuSelectPage : PageBase
    {
        public SkuSelectPage()
        {
            // Builds the XAML-declared controls; it must run in the constructor before any named
            // element is touched.
            InitializeComponent();
        }
    }
}
