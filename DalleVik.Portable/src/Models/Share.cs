/*
 * Keeps the fields of one share and records edits to them. Every property setter follows the same
 * path: compare the incoming value with the stored one, return at once if they match, otherwise
 * store it, set the inherited IsChanged flag and raise OnPropertyChanged with the property's name.
 * Because the comparison runs first, assigning an unchanged value, such as reloading identical
 * data, leaves IsChanged as it was and raises nothing. Nothing in this class sets IsChanged back
 * to false.
 */
using Newtonsoft.Json;
using PropertyChanged;
using System;
using System.Collections.Generic;

namespace DalleVik.Portable.Models
{
    /// <summary>
    /// A shared bundle of items. Each setter is change-only: it sets IsChanged and raises its
    /// notification only when the value differs, and strings compare ordinally.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class Share : ModelBase, IModelWithSnapshot, Synchronizer2.ISynchronizable
    {
        private string sharedByName;
        private string riderId;
        private bool isActive;
        private string branchLink;
        private AppSku appSku;
        /// <summary>
        /// Starts as null, and nothing in this class assigns a default, so readers of Items, and
        /// likewise Snapshots, must allow for null.
        /// </summary>
        private IEnumerable<ShareItem> items;
        private string title;
        private string publicDisplayTitle;
        private string description;
        private bool isHidden;
        private IEnumerable<Snapshot> snapshots;

        public string SharedByName
        {
            get => sharedByName;
            set
            {
                // Ordinal comparison is case-sensitive. Changing "Ride" to "ride" counts as a
                // change, and null to "" is a change because the two are not equal. Assigning null
                // over null returns early.
                if (string.Equals(sharedByName, value, StringComparison.Ordinal))
                    return;
                // The field is stored before IsChanged is set and the notification is raised, so a
                // PropertyChanged handler that reads SharedByName already sees the new value.
                sharedByName = value;
                IsChanged = true;
                OnPropertyChanged(nameof(SharedByName));
            }
        }

        public string RiderId
        {
            get => riderId;
            set
            {
                if (string.Equals(riderId, value, StringComparison.Ordinal))
                    return;
                riderId = value;
                IsChanged = true;
                OnPropertyChanged(nameof(RiderId));
            }
        }

        public bool IsActive
        {
            get => isActive;
            set
            {
                // For the two bool properties only a real flip counts. Setting true when the value
                // is already true returns without touching IsChanged.
                if (isActive == value)
                    return;
                isActive = value;
                IsChanged = true;
                OnPropertyChanged(nameof(IsActive));
            }
        }

        public string BranchLink
        {
            get => branchLink;
            set
            {
                if (string.Equals(branchLink, value, StringComparison.Ordinal))
                    return;
                branchLink = value;
                IsChanged = true;
                OnPropertyChanged(nameof(BranchLink));
            }
        }

        /// <summary>
        /// Unlike RidingConditionReport, nothing stamps the edition at construction. It stays at
        /// default(AppSku) until assigned.
        /// </summary>
        public AppSku AppSku
        {
            get => appSku;
            set
            {
                // Compared with ==, so reassigning the same edition is ignored, the same as for
                // the other properties.
                if (appSku == value)
                    return;
                appSku = value;
                IsChanged = true;
                OnPropertyChanged(nameof(AppSku));
            }
        }

        public IEnumerable<ShareItem> Items
        {
            get => items;
            set
            {
                // Compared by reference, so a new sequence holding the same items still marks the
                // share changed. Changing the existing sequence in place marks nothing.
                if (Equals(Items, value))
                    return;
                // Equals(object, object) treats two nulls as equal, so clearing an Items that is
                // already null does nothing. Replacing null with an empty sequence is a change.
                items = value;
                IsChanged = true;
                OnPropertyChanged(nameof(Items));
            }
        }

        public string Title
        {
            get => title;
            set
            {
                if (string.Equals(title, value, StringComparison.Ordinal))
                    return;
                title = value;
                IsChanged = true;
                OnPropertyChanged(nameof(Title));
            }
        }

        public string PublicDisplayTitle
        {
            get => publicDisplayTitle;
            set
            {
                if (string.Equals(publicDisplayTitle, value, StringComparison.Ordinal))
                    return;
                publicDisplayTitle = value;
                IsChanged = true;
                OnPropertyChanged(nameof(PublicDisplayTitle));
            }
        }

        public string Description
        {
            get => description;
            set
            {
                if (string.Equals(description, value, StringComparison.Ordinal))
                    return;
                description = value;
                IsChanged = true;
                OnPropertyChanged(nameof(Description));
            }
        }

        public bool IsHidden
        {
            get => isHidden;
            set
            {
                if (isHidden == value)
                    return;
                isHidden = value;
                IsChanged = true;
                OnPropertyChanged(nameof(IsHidden));
            }
        }

        public IEnumerable<Snapshot> Snapshots
        {
            get => snapshots;
            set
            {
                // Uses the same reference comparison as Items; replace the sequence to record a
                // change.
                if (Equals(Snapshots, value))
                    return;
                // The caller's reference is stored as is, not copied. A lazily evaluated sequence
                // is therefore enumerated again each time Snapshots is read.
                snapshots = value;
                IsChanged = true;
                OnPropertyChanged(nameof(Snapshots));
            }
        }

    }
}
