/*
 * Backs a configuration screen that shows the current server environment and offers commands that
 * open diagnostic and settings pages, clear stored trail systems or go back. On navigation it
 * reads the stored configuration from the configuration repository and copies its server
 * environment into a property that raises change notification. Each command property builds a new
 * CommandEx on every read rather than caching one.
 */
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Storage;

namespace DalleVik.Portable.PageModels
{
    public class ConfigurationPageModel : PageModelBase, Splat.IEnableLogger
    {
        /// <summary>
        /// Source of the stored configuration that OnNavigatedTo reads.
        /// </summary>
        readonly ConfigurationRepository configurationRepository;
        /// <summary>
        /// Used only by ClearTrailSystemsDataCommand, to delete all trail systems.
        /// </summary>
        readonly TrailSystemRepository trailSystemRepo;

        public ConfigurationPageModel(ConfigurationRepository repository, TrailSystemRepository trailSystemRepo)
        {
            this.configurationRepository = repository;
            this.trailSystemRepo = trailSystemRepo;
        }

        ServerEnvironmentInfo serverEnvironment;
        public ServerEnvironmentInfo ServerEnvironment 
        {
            get { return serverEnvironment; }
            private set
            {
                // Returning early on an unchanged value avoids a redundant PropertyChanged event
                // for bindings.
                if (serverEnvironment == value)
                    return;

                serverEnvironment = value;
                RaisePropertyChanged ("ServerEnvironment");
            }
        }

        public CommandEx ChooseEnvironmentCommand
        {
            get { return new CommandEx(() => this.NavigateTo<ServerEnvironmentPageModel>()); }
        }

        public CommandEx CheckHealthCommand
        {
            get { return new CommandEx(() => this.NavigateTo<HealthCheckPageModel>()); }
        }

        public CommandEx ShowMapSettings
        {
            get { return new CommandEx(() => this.NavigateTo<MapSettingsPageModel>()); }
        }

        public CommandEx ShowLinkStatus
        {
            get { return new CommandEx(() => this.NavigateTo<LinkStatusPageModel>()); }
        }

        public CommandEx ShowFuriousStatus
        {
            get { return new CommandEx(() => this.NavigateTo<FuriousStatusPageModel>()); }
        }

        public CommandEx ShowBluetoothReflash
        {
            get { return new CommandEx(() => this.NavigateTo<BluetoothReflashTestPageModel>()); }
        }

        public CommandEx ShowTestList
        {
            get { return new CommandEx(() => this.NavigateTo<IntegrationTestsPageModel>()); }
        }

        public CommandEx TestPersistenceAndSync
        {
            get { return new CommandEx(() => this.NavigateTo<TestPersistenceAndSyncPageModel>()); }
        }

        public CommandEx ShowDialogSamples 
        { 
            get { return new CommandEx(() => this.NavigateTo<DialogSamplePageModel>()); } 
        }

        public CommandEx ShowLogView
        {
            get { return new CommandEx(() => this.NavigateTo<LogViewPageModel>()); }
        }

        public CommandEx ShowRideFileUtilities
        {
            get { return new CommandEx(() => this.NavigateTo<RideFileUtilitiesPageModel>()); }
        }

        public CommandEx ShowDealersListPage
        {
            get { return new CommandEx(() => this.NavigateTo<DealersListPageModel>()); }
        }

        public CommandEx ClearTrailSystemsDataCommand 
        {
            get 
            {
                return new CommandEx(async 
                    () => 
                    {
                        // The loading indicator is shown before the delete is awaited and is
                        // hidden only after DeleteAll has finished.
                        DialogService.ShowLoading("Deleting trail systems.");
                        await this.trailSystemRepo.DeleteAll();
                        DialogService.HideLoading();
                    });
            }
        }

        public CommandEx DoneCommand
        {
            get 
            {
                return new CommandEx(async
                    () =>
                    {
                        // Returns to the previous page; this page model writes no configuration,
                        // so there is nothing to save first.
                        await GoBack();
                    });
            }
        }

        /// <summary>
        /// Runs on each navigation to this page, so the displayed environment is re-read from
        /// storage every time the page is shown.
        /// </summary>
        protected async override Task OnNavigatedTo(PageModelNavigationEventArgs navEventArgs)
        {
            var configRunLoad = await this.configurationRepository.Get();

            // Only the server environment is copied; no other configuration value is exposed by
            // this page model.
            ServerEnvironment = configRunLoad.ServerEnvironment;
        }
    }
}
