/*
 * A Grid-based view whose contents are defined in its build-time-compiled XAML markup.
 */
using DalleVik.Portable.PageModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MaintenanceRecordView : Grid
    {
        public MaintenanceRecordView()
        {
            // Builds the XAML-defined children; without it the grid stays empty.
            InitializeComponent();
        }
    }
}
