/*
 * A view model that exposes one maintenance ServiceInterval to the view. It covers the interval's
 * identity and texts, its schedule in miles, kilometers and hours, the remaining distance and
 * time, progress with a color, a state string with one flag per state, and any dismissal record.
 */
#nullable enable

using MvvmHelpers;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels.Base;
using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace DalleVik.Portable.PageModels.Maintenance
{
    /// <summary>
    /// Through IEquatable&lt;ServiceInterval&gt;, an item can be compared directly against a model
    /// instance, not only against another view model.
    /// </summary>
    public interface IServiceIntervalItemViewModel : IItemViewModel<ServiceInterval>, IEquatable<ServiceInterval>
    {
        Guid Id { get; }

        string IntervalKey { get; }

        Boolean IsExpanded { get; }

        string Name { get; }

        string Description { get; }

        int ScheduledMiles { get; }

        int ScheduledKilometers { get; }

        int ScheduledHours { get; }

        int DueInMeters { get; }

        int DueInHours { get; }

        string DueInLabel { get; }

        int ProgressPercent { get; }

        string ProgressColor { get; }

        string IntervalState { get; }

        bool IsCompleted { get; }

        bool IsInProgress { get; }

        bool IsSkipped { get; }

        bool IsOverdue { get; }

        bool IsFuture { get; }

        bool IsUnknown { get; }

        DateTime? DismissedDate { get; }

        int? DismissedAtOdometerMeters { get; }

        int DismissedAtHours { get; }

        /// <summary>
        /// Tasks is the only settable member here, so a task list can be attached or replaced after
        /// the item is built.
        /// </summary>
        IServiceIntervalTaskListViewModel Tasks { get; set; }
    }
}
