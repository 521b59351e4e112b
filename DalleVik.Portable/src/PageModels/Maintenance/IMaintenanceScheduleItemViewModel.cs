/*
 * View model for a maintenance schedule: model number, language, current odometer in meters and
 * hours, the previous, current and next service intervals, and the full interval list.
 */
using DalleVik.Portable.PageModels.Base;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.PageModels.Maintenance
{
    public interface IMaintenanceScheduleItemViewModel : IItemViewModel<MaintenanceSchedule>
    {
        string ModelNumber { get; }

        string LanguageCode { get; }

        int CurrentOdometerMeters { get; }

        int CurrentHours { get; }

        IServiceIntervalItemViewModel PreviousInterval { get; }

        IServiceIntervalItemViewModel CurrentInterval { get; }

        IServiceIntervalItemViewModel NextInterval { get; }

        IServiceIntervalListViewModel Intervals { get; }

        /// <summary>
        /// Takes an odometer value and returns the matching next-service interval view model.
        /// </summary>
        IServiceIntervalItemViewModel GetNextService(int odometer);
    }
}
