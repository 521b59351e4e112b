/*
 * A list cell whose content is built by InitializeComponent from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Controls
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewPostCell : ViewCell
    {
        public NewPostCell()
        {
            InitializeComponent();
        }
    }
}
