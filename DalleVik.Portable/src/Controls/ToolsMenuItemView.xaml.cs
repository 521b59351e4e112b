/*
 * Code-behind for a StackLayout whose child views are declared in XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ToolsMenuItemView : StackLayout
    {

        public ToolsMenuItemView()
        {
            // Loads the compiled XAML into this layout.
            InitializeComponent();
        }
    }
}
