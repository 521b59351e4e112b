/*
 * Lets the user pick one server environment from the stored configuration and writes that choice
 * back to it. Forward navigation fills ServerEnvironmentInfos from ConfigurationRepository.
 * Setting SelectedServer to a non-null value runs DoneCommand, which navigates back. The back
 * navigation then saves the selection through Upsert. The selectedServer field carries the choice
 * from the property setter to OnNavigatingFrom.
 */
#region Using Directives

using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using DalleVik.Portable.Models;
using DalleVik.Portable.Storage;

#endregion

namespace DalleVik.Portable.PageModels
{
    public class ServerEnvironmentPageModel : PageModelBase
    {
        ObservableCollection<ServerEnvironmentInfo> serverEnvironmentInfos;
        ConfigurationRepository configRepository;

        public ServerEnvironmentPageModel(
            ConfigurationRepository configRepository)
        {
            this.configRepository = configRepository;
            ServerEnvironmentInfos = new ObservableCollection<ServerEnvironmentInfo>();
        }

        public ObservableCollection<ServerEnvironmentInfo> ServerEnvironmentInfos
        {
            get { return serverEnvironmentInfos; }
            set
            {
                // Reference equality check skips the change notification when the same collection
                // instance is assigned again.
                if (serverEnvironmentInfos == value)
                    return;

                serverEnvironmentInfos = value;
                RaisePropertyChanged("ServerEnvironmentInfos");
            }
        }

        ServerEnvironmentInfo selectedServer;

        public ServerEnvironmentInfo SelectedServer
        {
            get { return selectedServer; }
            set
            {
                if (value == selectedServer)
                    return;

                selectedServer = value;

                RaisePropertyChanged("SelectedServer");

                // Picking a server closes the page at once; setting the selection to null still
                // raises the notification but stays on the page.
                if (selectedServer != null)
                    DoneCommand.Execute(null);
            }
        }

        protected ICommand DoneCommand
        {
            // Each read builds a new CommandEx wrapping GoBack, so the command holds no state
            // between uses.
            get { return new CommandEx(async () => await this.GoBack()); }
        }

        protected override async Task OnNavigatedTo(PageModelNavigationEventArgs navEventArgs)
        {
            // Only forward navigation loads the list, so coming back to this page does not reload
            // the items.
            if (navEventArgs.Forward)
            {
                var config = await configRepository.Get();
                foreach (var item in config.ServerEnvironmentInfos)
                {
                    // Items are appended one at a time to the existing observable collection, so
                    // the bound list is notified of each addition.
                    ServerEnvironmentInfos.Add(item);
                }
            }

        }

        protected override async Task OnNavigatingFrom(PageModelNavigationMode navMode)
        {
            if (navMode == PageModelNavigationMode.Back && selectedServer != null)
            {
                await configRepository.Upsert((config) =>
                {
                    // This runs on back navigation only when a server was picked, so the stored
                    // environment is kept when nothing was chosen.
                    config.ServerEnvironment = selectedServer;
                });
            }
        }
    }
}
