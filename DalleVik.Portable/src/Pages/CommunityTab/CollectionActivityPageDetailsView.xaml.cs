/*
 * Code-behind for a XAML view derived from ActivityPageDetailsCollectionViewBase; its constructor
 * loads the markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages.CommunityTab
{
    public partial class CollectionActivityPageDetailsView : ActivityPageDetailsCollectionViewBase
    {
        public CollectionActivityPageDetailsView()
        {
            // Generated from the paired XAML file; named elements stay null until this call runs.
            InitializeComponent();
        }
    }
}
