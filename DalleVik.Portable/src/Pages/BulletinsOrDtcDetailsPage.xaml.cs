/*
 * The page receives its model through the constructor and passes it to PageBase before loading its
 * XAML layout.
 */
using DalleVik.Portable.PageModels;

namespace DalleVik.Portable.Pages
{
    public partial class BulletinsOrDtcDetailsPage : PageBase
    {
        public BulletinsOrDtcDetailsPage(BulletinsOrDtcDetailsPageModel pageModel) : base(pageModel)
        {
            InitializeComponent();
        }
    }
}
