/*
 * Presents upcoming maintenance for one vehicle. It is built from a tuple of the vehicle, its
 * policy contract, the user profile and the maintenance schedule, and adds odometer, ownership and
 * progress-visibility details.
 */
#nullable enable

using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Units;
using DalleVik.Portable.PageModels.Base;
using RoleService.Contracts;
using System;

namespace DalleVik.Portable.PageModels.Maintenance
{
    public interface IUpcomingServiceWidgetViewModel : IItemViewModel<(Vehicle Vehicle,
        VehiclePolicyContract Policy,
        UserProfileDetail User,
        MaintenanceSchedule Schedule)>
    {
        Distance Odometer { get; }

        String OdometerLabel { get; }

        bool IsProgressVisible { get; }

        bool IsOwner { get; }

        IServiceIntervalItemViewModel CurrentService { get; }

        /// <summary>
        /// Unlike CurrentService, the selection and the interval list may be null and can be
        /// replaced from outside.
        /// </summary>
        IServiceIntervalItemViewModel? SelectedService { get; set; }

        IServiceIntervalListViewModel? Services { get; set; }
    }
}
