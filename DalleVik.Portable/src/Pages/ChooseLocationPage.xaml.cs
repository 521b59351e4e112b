/*
 * Code-behind for a XAML page deriving from PageBase; it adds no logic, and its content comes from
 * XAML compiled at build time.
 */
using Xamarin.CommunityToolkit.Converters;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using DalleVik.Portable.Behaviors;
using DalleVik.Portable.Controls;
using DalleVik.Portable.Converters;
using DalleVik.Portable.I18n;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChooseLocationPage : PageBase
    {
        public ChooseLocationPage()
        {
            // Builds the page from its XAML, so named elements exist only after this call.
            InitializeComponent();
        }
    }
}
