/*
 * Xamarin.Forms page on PageBase whose layout comes entirely from compiled XAML, with no logic of
 * its own.
 */
using DalleVik.Portable.Services;
using DalleVik.Portable.ViewModels;
using DalleVik.RemoteOperations;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RatingFilterPage : PageBase
    {
        public RatingFilterPage()
        {
            // Builds the XAML-declared controls; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
