/*
 * A page with no logic of its own, whose constructor only builds its layout from compiled XAML.
 */
using System.Reactive.Linq;
using DalleVik.Portable.Controls.Buttons;
using DalleVik.Portable.Controls.Common;
using DalleVik.Portable.I18n;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IgnitionSecurityRecoverPinPage : PageBase
    {
        public IgnitionSecurityRecoverPinPage()
        {
            // Builds the visual tree, so named elements stay null until this call runs.
            InitializeComponent();
        }
    }
}
