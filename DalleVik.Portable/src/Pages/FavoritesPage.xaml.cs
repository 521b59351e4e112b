/*
 * Compiled XAML page that runs its FavoritesPageModel binding context's PageOnAppearing command,
 * with a null parameter, whenever it appears.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FavoritesPage : LazyLoadPageBase
    {
        public FavoritesPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            // The cast after this throws if BindingContext is null or not a FavoritesPageModel.
            base.OnAppearing();

            ((PageModels.FavoritesPageModel)BindingContext).PageOnAppearing.Execute(null);
        }
    }
}
