/*
 * Exposes two GPS filtering settings, the minimum movement threshold in meters and the duplicate
 * location minimum, read and written directly through the configuration service by key.
 */
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.PageModels
{
    public class ImprovedGpsFilteringSettingsPageModel : PageModelBase
    {
        readonly IConfigurationService configurationService;

        public ImprovedGpsFilteringSettingsPageModel(IConfigurationService configurationService)
        {
            this.configurationService = configurationService;
        }

        public double MinimumMovementThreshold
        {
            // No value is cached: each get asks the service for the persisted property and blocks
            // on Result until it returns.
            get => configurationService.GetPersistedProperty<double>("ImprovedGpsFilteringMinimumMovementThresholdInMeters").Result.Value;
            set
            {
                // The comparison reads the stored value again through the getter, so setting the
                // current value neither writes nor raises a change.
                if (MinimumMovementThreshold == value)
                    return;

                configurationService.GetPersistedProperty<double>("ImprovedGpsFilteringMinimumMovementThresholdInMeters").Result.Value = value;
                RaisePropertyChanged();
            }
        }

        public int DuplicateLocationMinimum
        {
            get => configurationService.GetPersistedProperty<int>("ImprovedGpsFilteringDuplicateLocationMinimum").Result.Value;
            set
            {
                if (DuplicateLocationMinimum == value)
                    return;

                configurationService.GetPersistedProperty<int>("ImprovedGpsFilteringDuplicateLocationMinimum").Result.Value = value;
                RaisePropertyChanged();
            }
        }
    }
}
