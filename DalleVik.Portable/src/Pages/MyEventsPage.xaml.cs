/*
 * Page that runs its bound page model's PageOnAppearing command each time it appears.
 */
using DalleVik.Portable.PageModels;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyEventsPage : LazyLoadPageBase
    {
        public MyEventsPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            // The base handling runs first, and BindingContext must already be a MyEventsPageModel
            // or this cast fails.
            base.OnAppearing();
            ((MyEventsPageModel)BindingContext).PageOnAppearing.Execute(null);
        }
    }
}
