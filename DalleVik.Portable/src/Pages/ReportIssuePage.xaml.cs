/*
 * Page built from compiled XAML whose constructor loads the markup and then focuses the editor
 * element so typing can start immediately.
 */
namespace DalleVik.Portable.Pages
{
    using DalleVik.Portable.Controls;
    using DalleVik.Portable.Controls.Buttons;
    using DalleVik.Portable.Converters;
    using DalleVik.Portable.Effects;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReportIssuePage : PageBase
    {
        public ReportIssuePage()
        {
            this.InitializeComponent();
            // Must follow InitializeComponent, which assigns the editor field from the XAML.
            editor.Focus();
        }
    }
}
