/*
 * Code-behind for a compiled XAML page that calls its page model's RemoveScreenFromStack each time
 * the page appears.
 */
using DalleVik.Portable.Controls;
using DalleVik.Portable.Converters;
using DalleVik.Portable.PageModels;
using FFImageLoading.Forms;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TapGestureRecognizer = Xamarin.Forms.TapGestureRecognizer;
using DalleVik.Portable.Models;
using DalleVik.Portable.Utilities;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActivityItemDetailsPage : PageBase
    {
        public ActivityItemDetailsPage()
        {
            InitializeComponent();           
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The cast needs the binding context to be an ActivityItemDetailsPageModel, or it
            // throws InvalidCastException; Task.FromResult wraps the call's result, which is then
            // discarded.
            Task.FromResult(((ActivityItemDetailsPageModel)BindingContext).RemoveScreenFromStack());
        }
    }
}
