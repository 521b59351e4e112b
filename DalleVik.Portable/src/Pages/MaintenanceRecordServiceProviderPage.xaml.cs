/*
 * Constructs the page by loading its XAML-defined layout, adding no further behavior.
 */
namespace DalleVik.Portable.Pages {
    
    public partial class MaintenanceRecordServiceProviderPage : PageBase {
        
        public MaintenanceRecordServiceProviderPage() {
            this.InitializeComponent();
        }
    }
}
