/*
 * Xamarin.Forms data template whose constructor loads its content from XAML via
 * InitializeComponent.
 */
namespace DalleVik.Portable.Pages {
    
    public partial class ToolsHeaderTemplate : global::Xamarin.Forms.DataTemplate {
        
        public ToolsHeaderTemplate() {
            this.InitializeComponent();
        }
    }
}
