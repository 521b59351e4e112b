/*
 * Shows a running spinner with a text label while the page is on screen, starting it when the page
 * appears and stopping it when it disappears.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    // Docs: https://docs.microsoft.com/en-us/xamarin/xamarin-forms/deploy-test/profile/xaml-compilation
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoadingPage : ContentPage
    {
        public string LoadingText
        {
            // Reads and writes go straight to the label, so the text is null whenever the label
            // does not exist.
            get => LoadingLabel?.Text;
            set
            {
                // Ordinal comparison, so only an exact same string skips the update and change
                // notification.
                if (string.Equals(LoadingText, value, StringComparison.Ordinal))
                {
                    return;
                }
                if (LoadingLabel != null)
                {
                    LoadingLabel.Text = value;
                }
                OnPropertyChanged();
            }
        }

        public LoadingPage(string loadingPageText)
        {
            InitializeComponent();
            LoadingText = loadingPageText;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            LoadingSpinner.IsRunning = true;

        }

        protected override void OnDisappearing()
        {
            LoadingSpinner.IsRunning = false;
            base.OnDisappearing();
        }
    }
}
