/*
 * A small secondary-style action button that loads its own XAML; its constants give a 60 by 30
 * default size.
 */
using Xamarin.Forms.Xaml;
namespace DalleVik.Portable.Controls.Buttons
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EntityActionButton : ButtonSecondary
    {
		public const double DefaultHeight = 30;
		public const double DefaultWidth = 60;
        public EntityActionButton()
		{
			InitializeComponent();
		}
	}
}
