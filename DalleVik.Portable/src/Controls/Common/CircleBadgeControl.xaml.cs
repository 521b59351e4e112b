/*
 * A Frame subclass that only loads its compiled XAML; BadgeContainer creates one as its default
 * BadgeView.
 */
using Xamarin.CommunityToolkit.Converters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Controls.Common
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CircleBadgeControl : Frame
    {
        public CircleBadgeControl()
        {
            InitializeComponent();
        }
    }
}
