/*
 * Code-behind for a label whose markup comes from its companion XAML file.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages.CommunityTab
{
    public partial class CollectionActivityListItemDetailsView : Label
    {
        public CollectionActivityListItemDetailsView()
        {
            // Applies the XAML-declared properties to this label, so it must run first.
            InitializeComponent();
        }
    }
}
