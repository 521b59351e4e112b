/*
 * StackLayout item template whose constructor only builds the child views declared in its XAML
 * markup.
 */
using DalleVik.Portable.Extensions;
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    public partial class SearchUserContentItemTemplate : StackLayout
    {
        public SearchUserContentItemTemplate()
        {
            InitializeComponent();
        }
    }
}
