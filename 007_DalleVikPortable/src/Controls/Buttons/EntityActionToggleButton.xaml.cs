using Xamarin.Forms.Xaml;
namespace DalleVik.Portable.Controls.Buttons
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [Xamarin.Forms.Xaml.XamlFilePath("Controls/Buttons/EntityActionToggleButton.xaml")]
    public partial class EntityActionToggleButton : ToggleButtonSecondary
    {
        /// <summary>
        /// Its XAML repeats the 60 by 30 size as literals, so keep it in step with
        /// EntityActionButton.
        /// </summary>
        public EntityActionToggleButton()
		{
			InitializeComponent();
		}
    }
}
