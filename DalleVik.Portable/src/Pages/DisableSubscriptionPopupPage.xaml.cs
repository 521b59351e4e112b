/*
 * Declares a popup page whose constructor builds its XAML-declared layout and inherits all other
 * behaviour from RGPopupPageBase.
 */
using System.CodeDom.Compiler;

using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using DalleVik.Portable.Controls.Buttons;

using Rg.Plugins.Popup.Pages;

namespace DalleVik.Portable.Pages
{
    public partial class DisableSubscriptionPopupPage : RGPopupPageBase
    {
        public DisableSubscriptionPopupPage ()
        {
            // Builds the XAML-defined controls, so named elements stay null until this call has
            // run.
            InitializeComponent();
        }
    }
}
