/*
 * Xamarin.Forms page that loads its compiled XAML layout and disposes its binding context when the
 * page disappears.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BluetoothLEAdapterPage : ContentPage
    {
        public BluetoothLEAdapterPage()
        {
            InitializeComponent ();
        }
        protected override void OnDisappearing()
        {
            // Null or non-disposable binding contexts are skipped.
            if ((BindingContext is System.IDisposable disposingPageContainer))
            {
                disposingPageContainer.Dispose();
            }

            base.OnDisappearing();
        }
    }
}
