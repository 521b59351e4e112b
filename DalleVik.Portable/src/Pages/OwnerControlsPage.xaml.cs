/*
 * Code-behind for a XAML page that hands the hardware back button to its page model's back
 * command.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DalleVik.Portable.Controls;
using DalleVik.Portable.PageModels;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OwnerControlsPage : PageBase
    {
        public OwnerControlsPage()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            ((OwnerControlsPageModel)BindingContext)?.BackButtonCommand.Execute(null);

            // Returning true marks the press as handled, so Xamarin.Forms skips its default back
            // navigation, even when a null binding context means no command ran.
            return true;
        }
    }
}
