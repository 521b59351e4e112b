/*
 * Home page card that exposes a bindable command: NavigateToPathCommand, created once in the
 * constructor, passes a string path to NavigateToPath, which opens it in the device's external
 * browser.
 */
using System;
using System.Windows.Input;
using DalleVik.Portable.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccessoriesServiceCard : HomePageCard
    {
        ICommand navigateToPathCommand;

        public AccessoriesServiceCard()
        {
            InitializeComponent();


            NavigateToPathCommand = new CommandEx<string>(NavigateToPath);
        }

        public ICommand NavigateToPathCommand
        {
            get => navigateToPathCommand;
            private set
            {
                // Bindings are notified only when a different command is assigned.
                if (Equals(navigateToPathCommand, value))
                    return;
                navigateToPathCommand = value;
                OnPropertyChanged(nameof(NavigateToPathCommand));
            }
        }

        public async void NavigateToPath(string path)
        {
            // Null or empty paths are ignored; any other value must parse as an absolute URI.
            if (!string.IsNullOrEmpty(path))
                await Browser.OpenAsync(new Uri(path), BrowserLaunchMode.External);
        }
    }
}
