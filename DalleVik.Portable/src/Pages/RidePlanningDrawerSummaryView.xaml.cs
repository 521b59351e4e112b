/*
 * Code-behind for a StackLayout summary view whose XAML is compiled at build time; its constructor
 * only builds the controls declared in that XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DalleVik.Portable.Converters;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Controls;
using DalleVik.Portable.PageModels;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RidePlanningDrawerSummaryView : StackLayout
    {
        public RidePlanningDrawerSummaryView()
        {
            InitializeComponent();
        }
    }
}
