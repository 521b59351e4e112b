using Xamarin.Forms;

using DalleVik.Portable.Controls;
using DalleVik.Portable.Controls.Buttons;
using DalleVik.Portable.Converters;

namespace DalleVik.Portable.Pages
{
    public partial class ReportIssueThankYouPage : PageBase
    {
        public ReportIssueThankYouPage()
        {
            InitializeComponent();
            
            
            // Bottom padding is 80 once feedback was submitted and 50 before; the other sides stay
            // 20.
            stack.SetBinding (Xamarin.Forms.Layout.PaddingProperty, "DidSubmitMedalliaFeedback", BindingMode.Default, new SourceToTargetTypeConverter<bool, Thickness>(didSubmit => new Thickness(20, 20, 20, didSubmit ? 80 : 50)));
        }
    }
}
