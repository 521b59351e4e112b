/*
 * Code-behind for a XAML page that resolves a thread helper when it is built and, each time it
 * appears, waits 200 ms and then focuses the passcode entry.
 */
using DalleVik.Portable.Extensions;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EnterGroupPasscodePage : PageBase
    {
        readonly IThreadInvocationHelper threadHelper;

        public EnterGroupPasscodePage()
        {
            InitializeComponent();
            threadHelper = AppIoC.Resolve<IThreadInvocationHelper>();
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            // OnAppearing is async void, so the caller does not wait for this delay or the focus
            // call.
            await Task.Delay(200);
            passcodeEntry.Focus(0);
        }
    }
}
