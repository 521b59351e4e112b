/*
 * A home page card exposing a bindable command that opens a string path in the device's external
 * browser.
 */
using System;
using System.Windows.Input;
using DalleVik.Portable.Controls;
using DalleVik.Portable.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OwnersManualsCard : HomePageCard
    {
        private ICommand _navigateToPathCommand;

        public OwnersManualsCard()
        {
            InitializeComponent();
            // The command passes its string parameter to NavigateToPath, and assigning it through
            // the setter raises a property change for bindings.
            NavigateToPathCommand = new CommandEx<string>(NavigateToPath);
        }

        public ICommand NavigateToPathCommand
        {
            get => _navigateToPathCommand;
            private set
            {
                // Assigning the same instance again raises no change notification.
                if (Equals(_navigateToPathCommand, value)) return;

                _navigateToPathCommand = value;

                OnPropertyChanged();
            }
        }

        public async void NavigateToPath(string path)
        {
            // A null or empty path opens nothing, while any other string must parse as an absolute
            // URI.
            if(!string.IsNullOrEmpty(path))
            {
                await Browser.OpenAsync(new Uri(path), BrowserLaunchMode.External);
            }
        }
    }
}
