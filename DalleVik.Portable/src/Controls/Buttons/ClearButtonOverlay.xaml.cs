/*
 * An overlay clear button that adds only its own XAML to the secondary button.
 */
using Xamarin.Forms.Xaml;
namespace DalleVik.Portable.Controls.Buttons
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClearButtonOverlay : ButtonSecondary
    {
        public ClearButtonOverlay()
        {
            InitializeComponent();
        }
    }
}
