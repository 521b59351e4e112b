/*
 * Passes each tapped item of its XAML-defined list to the page model to set the app language.
 */
using DalleVik.Portable.PageModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChooseLanguagePage : PageBase
	{
        private ChooseLanguagePageModel viewModel;

        public ChooseLanguagePage(ChooseLanguagePageModel chooseLanguagePageModel)
        {
            InitializeComponent();
            this.viewModel = chooseLanguagePageModel;
        }

        /// <summary>
        /// As async void, the handler returns before SetAppLanguage completes.
        /// </summary>
        private async void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            await this.viewModel.SetAppLanguage(e.Item);
        }
    }
}
