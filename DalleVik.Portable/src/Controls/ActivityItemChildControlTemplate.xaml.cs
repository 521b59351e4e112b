/*
 * Code-behind for a XAML-defined Xamarin.Forms control template.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Controls
{
    public partial class ActivityItemChildControlTemplate : ControlTemplate
    {
        public ActivityItemChildControlTemplate()
        {
            // Loads the template's content from the paired XAML markup.
            InitializeComponent();
        }
    }
}
