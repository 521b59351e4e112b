/*
 * Code-behind for a XAML-defined data template, whose constructor loads that markup through
 * InitializeComponent.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    public partial class GroupSectionHeaderJoinedDataTemplate : DataTemplate
    {
        public GroupSectionHeaderJoinedDataTemplate()
        {
            InitializeComponent();
        }
    }
}
