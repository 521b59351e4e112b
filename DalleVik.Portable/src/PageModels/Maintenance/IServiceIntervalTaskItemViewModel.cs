/*
 * Exposes a single ServiceTask to the view as an id, a name and a description, and can be compared
 * directly with a ServiceTask model.
 */
#nullable enable

using MvvmHelpers;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels.Base;
using System;
using System.ComponentModel;

namespace DalleVik.Portable.PageModels.Maintenance
{
    public interface IServiceIntervalTaskItemViewModel : IItemViewModel<ServiceTask>, IEquatable<ServiceTask>
    {
        Guid Id { get; }

        string Name { get; }

        string Description { get; }
    }
}
