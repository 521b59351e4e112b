/*
 * Popup page whose constructor only loads its XAML-defined layout.
 */
using DalleVik.Portable.Controls;
using DalleVik.Portable.Controls.Buttons;

namespace DalleVik.Portable.Pages
{
    public partial class DiagnosticCodesClearPopupPage : RGPopupPageBase
    {
        public DiagnosticCodesClearPopupPage()
        {
            InitializeComponent();
        }
    }
}
