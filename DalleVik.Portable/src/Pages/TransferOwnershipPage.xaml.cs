/*
 * Code-behind for a XAML page whose markup is compiled at build time.
 */
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TransferOwnershipPage : PageBase
    {
        public TransferOwnershipPage()
        {
            // Creates the controls declared in the XAML; named elements are null before this.
            InitializeComponent();
        }
    }
}
