/*
 * Code-behind for a compiled XAML StackLayout; its constructor only loads the markup-defined
 * content through InitializeComponent.
 */
using DalleVik.Portable.Converters;
using DalleVik.Portable.Controls;
using DalleVik.Portable.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GeofenceSummaryView : StackLayout
    {
        public GeofenceSummaryView()
        {
            InitializeComponent();
        }
    }
}
