/*
 * Lets the user pick a base map layer. On forward navigation the base layers from the stored
 * configuration are appended to a bindable list. Picking one writes it straight to the shared map
 * operations object and navigates back. The selection is not held here: it is read from and
 * written to that map object, so the bound value always reflects the layer the map currently uses.
 */
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using DalleVik.Portable.Storage;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace DalleVik.Portable.PageModels
{
    public class MapLayerPageModel : PageModelBase
    {
        public MapLayerPageModel(IMapOperations map, ConfigurationRepository configRepository)
        {
            this.configRepository = configRepository;
            this.map = map;
            Layers = new ObservableCollection<BaseLayer>();
        }

        [DebuggerStepThrough]
        protected override async Task OnNavigatedTo(PageModelNavigationEventArgs navEventArgs)
        {
            // Only forward arrivals load layers; coming back to this page from another one leaves
            // the list as it is.
            if (navEventArgs.Forward)
            {
                var configuration = await configRepository.Get(false);
                foreach (var layer in configuration.BaseLayers)
                    Layers.Add(layer);
            }
        }

        private ObservableCollection<BaseLayer> layers;
        public ObservableCollection<BaseLayer> Layers
        {
            get { return layers; }
            set
            {
                if (layers == value)
                    return;
                layers = value;
                RaisePropertyChanged();
            }
        }

        public BaseLayer SelectedLayer
        {
            get { return map.SelectedLayer; }
            set
            {
                // The comparison is against the map's current layer, so re-picking the active
                // layer neither reassigns it nor navigates back.
                if (SelectedLayer == value)
                    return;
                // A null selection is not passed to the map and causes no navigation; only the
                // change notification is raised.
                if (value != null)
                {
                    map.SelectedLayer = value;
                    DoneCommand.Execute(null);
                }
                RaisePropertyChanged();
            }
        }

        protected ICommand DoneCommand
        {
            // Each read builds a new command; executing it navigates back via GoBack(false).
            get { return new CommandEx(async () => { await GoBack(false); }); }
        }

        private readonly ConfigurationRepository configRepository;
        private readonly IMapOperations map;
    }
}
