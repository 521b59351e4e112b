/*
 * StackLayout whose child views are built from its paired XAML markup.
 */
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    public partial class TrailsHeaderTemplate : StackLayout
    {
        public TrailsHeaderTemplate()
        {
            // Must run first, before any code touches the XAML-declared children.
            InitializeComponent();
        }
    }
}
