using DalleVik.Portable.Extensions;
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    /// <summary>
    /// Search recent item template.
    /// </summary>
    public partial class SearchRecentItemTemplate : StackLayout
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="T:DalleVik.Portable.Pages.SearchRecentItemTemplate"/> class.
        /// </summary>
        public SearchRecentItemTemplate()
        {
            // Builds the XAML row, binding icon and label to ImageIconSource and Name of the
            // BindingContext.
            InitializeComponent();
        }
    }
}
