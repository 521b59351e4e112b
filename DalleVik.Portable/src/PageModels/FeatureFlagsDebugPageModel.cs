/*
 * Lists the remote feature flags for display. On navigation to the page it loads the stored
 * RemoteFeatureFlags object and turns each of its public instance properties into a name and
 * on/off row in RemoteFeatureFlagsForDisplay. IsInitialized becomes true once the rows have been
 * added.
 */
using System.Collections.ObjectModel;
using System.Reflection;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Storage;
          
namespace DalleVik.Portable.PageModels
{ 
    public class FeatureFlagsDebugPageModel : PageModelBase
    {
        private readonly ISingletonRepository<RemoteFeatureFlags> remoteFeatureFlagsRepository;
        public ObservableCollection<RemoteFeatureFlagViewModel> RemoteFeatureFlagsForDisplay { get; } = new ObservableCollection<RemoteFeatureFlagViewModel>();
        private RemoteFeatureFlags remoteFeatureFlags;

        public FeatureFlagsDebugPageModel(ISingletonRepository<RemoteFeatureFlags> remoteFeatureFlagsRepository)
        {
            this.remoteFeatureFlagsRepository = remoteFeatureFlagsRepository;
        }

        private bool isInitialized;
        public bool IsInitialized
        {
            get => isInitialized;
            private set
            {
                if (isInitialized == value) return;
                isInitialized = value;
                RaisePropertyChanged();
            }
        }

        protected override async Task OnNavigatedTo(PageModelNavigationEventArgs navEventArgs)
        {
            remoteFeatureFlags = await remoteFeatureFlagsRepository.Get();

            GetRemoteFeatureFlags();
        }

        private void GetRemoteFeatureFlags()
        {
            // DeclaredOnly limits this to properties declared on the runtime type itself, leaving
            // out inherited ones. Each value is cast to bool, so a property of another type, or a
            // null value, throws here and IsInitialized stays false.
            foreach (PropertyInfo propertyInfo in this.remoteFeatureFlags.GetType().GetProperties(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public))
            {
                RemoteFeatureFlagsForDisplay.Add(new RemoteFeatureFlagViewModel() { DisplayName = propertyInfo.Name, IsOn = (bool)propertyInfo.GetValue(this.remoteFeatureFlags)});
            }
            IsInitialized = true;
        }

        /// <summary>
        /// A plain holder with no change notification, so a row's values do not update on screen
        /// after it is added.
        /// </summary>
        public class RemoteFeatureFlagViewModel
        {
            public string DisplayName { get; set; }
            public bool IsOn { get; set; }
        }
    }
}
