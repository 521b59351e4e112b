/*
 * Presents one maintenance task to the UI by exposing the Id, Name and Description of a wrapped
 * ServiceTask. SetItem replaces the task, and replacing it re-announces all three.
 */
using System;

using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels.Base;

namespace DalleVik.Portable.PageModels.Maintenance
{
    public class ServiceIntervalTaskItemViewModel : ItemViewModelBase<ServiceTask>, IServiceIntervalTaskItemViewModel
    {
        #region Fields

        private ServiceTask _InternalItem;

        #endregion

        #region Properties

        // Delegated properties for InternalItem
        public Guid Id => InternalItem?.Id ?? Guid.Empty;
        public string Name => InternalItem?.Name;
        public string Description => InternalItem?.Description;

        protected ServiceTask InternalItem
        {
            get => _InternalItem;
            set
            {
                // The check skips the notifications when the same task is set again. Any other
                // value, null included, is stored, and the values then read as Guid.Empty and
                // null.
                if (object.Equals(_InternalItem, value))
                {
                    return;
                }

                _InternalItem = value;
                RaisePropertyChanged(() => Id);
                RaisePropertyChanged(() => Name);
                RaisePropertyChanged(() => Description);
                RaisePropertyChanged(() => InternalItem);
            }
        }

        #endregion

        #region Public Methods

        public override bool Equals(ServiceTask item)
        {
        // Matches the wrapped task using the == operator of ServiceTask.
        return InternalItem == item;

    }

    public override void SetItem(ServiceTask item)
    {
        InternalItem = item;
    }
#endregion
    }
}
