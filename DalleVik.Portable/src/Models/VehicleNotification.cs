/*
 * Represents one vehicle notification, pairing stored fields (text, dates, type, ids, a uri and a
 * service-completed flag) with derived display values. Color, Backgroundcolor and the two icon
 * names are computed on every read by VehicleNotificationHelper from IsServiceCompleted and Type.
 * PostedDateAbbreviated formats PostedDate. The setters of those inputs therefore notify each
 * derived name before their own. Each stored setter skips equal values, sets IsChanged and
 * notifies. PopulateClone copies through the target's setters and then calls ModelBase's
 * PopulateClone, and Clone applies it to a new instance.
 */
using System;
using Xamarin.Forms;
using PropertyChanged;
using DalleVik.Portable.Extensions;

namespace DalleVik.Portable.Models
{
    [AddINotifyPropertyChangedInterface]
    public class VehicleNotification : ModelBase, ICloneable<VehicleNotification>
    {
        private string description;
        private DateTime expirationDate;
        private bool isServiceCompleted;
        private DateTime postedDate;
        private string title;
        private VehicleNotificationType type;
        private string vehicleId;
        private string vehicleNotificationId;
        private string vehicleNotificationUri;

        public Color Color => VehicleNotificationHelper.GetColor(IsServiceCompleted, Type);

        public Color Backgroundcolor => VehicleNotificationHelper.GetBackgroundColor(IsServiceCompleted, Type);

        public string Description
        {
            get => description;
            set
            {
                if (string.Equals(description, value, StringComparison.Ordinal)) return;
                description = value;
                IsChanged = true;
                this.NotifyPropertyChanged(nameof(Description));
            }
        }

        public DateTime ExpirationDate
        {
            get => expirationDate;
            set
            {
                // DateTime equality compares the tick count only. Two values with the same ticks
                // but a different Kind count as equal, so the new value is not stored.
                if (DateTime.Equals(expirationDate, value)) return;
                expirationDate = value;
                IsChanged = true;
                this.NotifyPropertyChanged(nameof(ExpirationDate));
            }
        }

        public string IconColorableImage => VehicleNotificationHelper.GetIconName(IsServiceCompleted, Type);

        /// <summary>
        /// Always passes the Advisory type, so of this model's state, only IsServiceCompleted
        /// changes this value.
        /// </summary>
        public string InformationIconColorableImage =>
            VehicleNotificationHelper.GetIconName(IsServiceCompleted, VehicleNotificationType.Advisory);

        public string PostedDateAbbreviated => PostedDate.ToAbbreviatedMonthDayYear();

        public bool IsServiceCompleted
        {
            get => isServiceCompleted;
            set
            {
                if (isServiceCompleted == value) return;
                isServiceCompleted = value;
                IsChanged = true;
                // Every value derived from IsServiceCompleted is notified before the property
                // itself.
                this.NotifyPropertyChanged(nameof(Color));
                this.NotifyPropertyChanged(nameof(Backgroundcolor));
                this.NotifyPropertyChanged(nameof(IconColorableImage));
                this.NotifyPropertyChanged(nameof(InformationIconColorableImage));
                this.NotifyPropertyChanged(nameof(IsServiceCompleted));
            }
        }

        public DateTime PostedDate
        {
            get => postedDate;
            set
            {
                if (DateTime.Equals(postedDate, value)) return;
                postedDate = value;
                IsChanged = true;
                // PostedDateAbbreviated is built from this date, so it is notified first.
                this.NotifyPropertyChanged(nameof(PostedDateAbbreviated));
                this.NotifyPropertyChanged(nameof(PostedDate));
            }
        }

        public string Title
        {
            get => title;
            set
            {
                if (string.Equals(title, value, StringComparison.Ordinal)) return;
                title = value;
                IsChanged = true;
                this.NotifyPropertyChanged(nameof(Title));
            }
        }

        public VehicleNotificationType Type
        {
            get => type;
            set
            {
                if (type == value) return;
                type = value;
                IsChanged = true;
                this.NotifyPropertyChanged(nameof(Color));
                this.NotifyPropertyChanged(nameof(Backgroundcolor));
                this.NotifyPropertyChanged(nameof(IconColorableImage));
                this.NotifyPropertyChanged(nameof(InformationIconColorableImage));
                this.NotifyPropertyChanged(nameof(PostedDateAbbreviated));
                this.NotifyPropertyChanged(nameof(Type));
            }
        }

        public string VehicleId
        {
            get => vehicleId;
            set
            {
                if (string.Equals(vehicleId, value, StringComparison.Ordinal)) return;
                vehicleId = value;
                IsChanged = true;
                this.NotifyPropertyChanged(nameof(VehicleId));
            }
        }

        public string VehicleNotificationId
        {
            get => vehicleNotificationId;
            set
            {
                if (string.Equals(vehicleNotificationId, value, StringComparison.Ordinal)) return;
                vehicleNotificationId = value;
                IsChanged = true;
                this.NotifyPropertyChanged(nameof(VehicleNotificationId));
            }
        }

        /// <summary>
        /// Exposed as Uri but stored in vehicleNotificationUri; PopulateClone copies it under the
        /// Uri name.
        /// </summary>
        public string Uri
        {
            get => vehicleNotificationUri;
            set
            {
                if (string.Equals(vehicleNotificationUri, value, StringComparison.Ordinal)) return;
                vehicleNotificationUri = value;
                IsChanged = true;
                this.NotifyPropertyChanged(nameof(Uri));
            }
        }

        public void PopulateClone(VehicleNotification clone)
        {
            clone.Description = Description;
            clone.ExpirationDate = ExpirationDate;
            clone.IsServiceCompleted = IsServiceCompleted;
            clone.PostedDate = PostedDate;
            clone.Title = Title;
            clone.Type = Type;
            clone.VehicleId = VehicleId;
            clone.VehicleNotificationId = VehicleNotificationId;
            clone.Uri = Uri;

            // This runs after the property copies above. Those setters have already set IsChanged
            // on the clone for each value that differed from the clone's previous one.
            base.PopulateClone(clone);
        }

        #region Implementation of ICloneable<out VehicleNotification>

        public VehicleNotification Clone()
        {
            // A new instance starts with default fields, so every non-default value copied in
            // counts as a change on the clone.
            var clone = new VehicleNotification();
            PopulateClone(clone);
            return clone;
        }

        #endregion
    }
}
