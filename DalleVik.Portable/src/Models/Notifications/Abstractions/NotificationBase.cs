/*
 * Base model for notifications that holds the fields common to them all. Each setter ignores an
 * equal value and otherwise stores it, sets IsChanged and raises a property notification.
 * Subclasses supply an empty DTO through CreateDto and extend PopulateDto. Each override calls the
 * base first, so common fields are written before the fields of its own kind. ToDto runs CreateDto
 * and then PopulateDto, in that order, and returns the filled DTO. The generic overload casts that
 * result.
 */
using System;
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Abstractions;

namespace DalleVik.Portable.Models.Notifications.Abstractions
{
    public abstract class NotificationBase : ModelBase, Synchronizer2.ISynchronizable
    {
        private string _riderId;
        private string _title;
        private string _body;
        private Guid? _campaignId;
        private NotificationStatus _notificationStatus;
        private DateTime? _eventDate;
        private NotificationTypeEnum _notificationType;
        private NotificationCampaignType _notificationCampaignType;
        /// <summary>
        /// Every new notification starts with the app-wide SKU, read when the object is
        /// constructed; the setter can replace it.
        /// </summary>
        private AppSku _appSku = AppConfig.AppSku;
        private Guid _notificationId;

        /// <summary>
        /// Assigning through the setters means that a type or campaign type other than the enum's
        /// default value sets IsChanged and raises notifications during construction.
        /// </summary>
        protected NotificationBase(NotificationTypeEnum notificationType, NotificationCampaignType notificationCampaignType)
        {
            Type = notificationType;
            CampaignType = notificationCampaignType;
        }

        public string RiderId
        {
            get => _riderId;
            set
            {
                // Ordinal, case-sensitive comparison decides whether the value really changed.
                if (string.Equals(_riderId, value, StringComparison.Ordinal))
                {
                    return;
                }

                _riderId = value;
                IsChanged = true;
                OnPropertyChanged(nameof(RiderId));
            }
        }

        public string Title
        {
            get => _title;
            set
            {
                if (string.Equals(_title, value, StringComparison.Ordinal))
                {
                    return;
                }

                _title = value;
                IsChanged = true;
                OnPropertyChanged(nameof(Title));
            }
        }

        public string Body
        {
            get => _body;
            set
            {
                if (string.Equals(_body, value, StringComparison.Ordinal))
                {
                    return;
                }

                _body = value;
                IsChanged = true;
                OnPropertyChanged(nameof(Body));
            }
        }

        public Guid? CampaignId
        {
            get => _campaignId;
            set
            {
                // Nullable equality treats null and null as equal, and null against any Guid as
                // different.
                if (CampaignId.Equals(value))
                {
                    return;
                }

                _campaignId = value;
                IsChanged = true;
                OnPropertyChanged(nameof(CampaignId));
            }
        }

        public NotificationStatus NotificationStatus
        {
            get => _notificationStatus;
            set
            {
                // Enum values compare directly, so only a different member counts as a change.
                if (_notificationStatus == value)
                {
                    return;
                }

                _notificationStatus = value;
                IsChanged = true;
                OnPropertyChanged(nameof(NotificationStatus));
            }
        }

        public DateTime? EventDate
        {
            get => _eventDate;
            set
            {
                if (EventDate.Equals(value))
                {
                    return;
                }

                _eventDate = value;
                IsChanged = true;
                OnPropertyChanged(nameof(EventDate));
            }
        }

        public NotificationTypeEnum Type
        {
            get => _notificationType;
            // Only this class and its subclasses can change the type after construction.
            protected set
            {
                if (_notificationType == value)
                {
                    return;
                }

                _notificationType = value;
                IsChanged = true;
                OnPropertyChanged(nameof(Type));
            }
        }

        public NotificationCampaignType CampaignType
        {
            get => _notificationCampaignType;
            protected set
            {
                if (_notificationCampaignType == value)
                {
                    return;
                }

                _notificationCampaignType = value;
                IsChanged = true;
                OnPropertyChanged(nameof(CampaignType));
            }
        }

        public AppSku AppSku
        {
            get => _appSku;
            set
            {
                if (_appSku == value)
                {
                    return;
                }

                _appSku = value;
                IsChanged = true;
                OnPropertyChanged(nameof(AppSku));
            }
        }

        public Guid NotificationId
        {
            get => _notificationId;
            set
            {
                if (_notificationId == value)
                {
                    return;
                }

                _notificationId = value;
                IsChanged = true;
                OnPropertyChanged(nameof(NotificationId));
            }
        }

        /// <summary>
        /// Should return an instance of the specific Dto this Notification maps to
        /// </summary>
        protected abstract NotificationBaseDto CreateDto();

        /// <summary>
        /// Populates the provided generic notification Dto with a set of values
        /// </summary>
        protected virtual void PopulateDto(NotificationBaseDto notificationDto)
        {
            // A null DTO is ignored; overrides check for null again after calling the base.
            if (notificationDto == null)
            {
                return;
            }

            // Only these common fields are written. Id takes the inherited Guid, while campaign,
            // event date, type, campaign type and NotificationId stay as CreateDto left them.
            notificationDto.RiderId = RiderId;
            notificationDto.Id = Guid;
            notificationDto.Title = Title;
            notificationDto.Body = Body;
            notificationDto.CreateDate = CreationDate;
            notificationDto.NotificationStatus = NotificationStatus;
            notificationDto.LastModifiedDate = LastModifiedDate;
            notificationDto.AppSku = AppSku;
        }

        /// <summary>
        /// Returns a base Notification Dto that can be generically sent to the TrailCMS
        /// </summary>
        public NotificationBaseDto ToDto()
        {
            // CreateDto must come first so that there is an instance to fill. For a battery
            // subclass the fill order is common fields, then code, then VIN, time and location,
            // and the voltage last. A null from CreateDto returns null.
            var notificationDto = CreateDto();
            PopulateDto(notificationDto);
            return notificationDto;
        }

        /// <summary>
        /// This generically returns the notification as the Property type.
        /// If you already know the base type, you should use ToDto instead
        /// </summary>
        public T ToDto<T>() where T : NotificationBaseDto => ToDto() as T;
    }
}
