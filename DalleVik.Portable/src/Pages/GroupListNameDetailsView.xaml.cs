/*
 * StackLayout whose only code builds its XAML-declared children when it is constructed.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GroupListNameDetailsView : StackLayout
    {
        public GroupListNameDetailsView()
        {
            InitializeComponent();
        }
    }
}
