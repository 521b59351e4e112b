/*
 * Code-behind for a data template whose content comes from its paired XAML markup.
 */
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    public partial class ToolbarItemGroupHeader : DataTemplate
    {
        public ToolbarItemGroupHeader()
        {
            // Builds the template from the XAML before it is used.
            InitializeComponent();
        }
    }
}
