/*
 * Page code-behind that builds its XAML layout, resolves a thread invocation helper, and passes
 * each appearing event on to its page model.
 */
using Xamarin.Forms;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Controls.Buttons;

namespace DalleVik.Portable.Pages
{
    public partial class WelcomeIntroPage : PageBase
    {
        protected readonly IThreadInvocationHelper threadHelper;
        public WelcomeIntroPage ()
        {
            InitializeComponent ();
            threadHelper = AppIoC.Resolve<IThreadInvocationHelper>();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // BindingContext must already be a WelcomeIntroPageModel, or the cast throws; if it is
            // null, the call below throws instead.
            var viewModel = (PageModels.WelcomeIntroPageModel)BindingContext;
            viewModel.OnAppearing();
        }
    }
}
