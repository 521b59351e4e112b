/*
 * Models a device update notification of type OtaUpdate in the information campaign, built on
 * GenericNotification and adding a CMSID string. It overrides CreateDto with its own DTO type but
 * inherits PopulateDto and the additional data dictionary.
 */
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications;
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Abstractions;

namespace DalleVik.Portable.Models.Notifications
{
    public class TalvitraDeviceUpdatedNotification : GenericNotification
    {
        private string cmsId;

        public TalvitraDeviceUpdatedNotification()
            : base(NotificationTypeEnum.OtaUpdate, NotificationCampaignType.Information)
        {
        }

        public string CMSID
        {
            get => cmsId;
            set
            {
                // An equal id, null included, sets nothing and raises no event; any other value
                // marks the notification changed.
                if (cmsId == value)
                {
                    return;
                }

                cmsId = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(CMSID));
            }
        }

        protected override NotificationBaseDto CreateDto()
        {
            return new TalvitraDeviceUpdatedNotificationDto();
        }
    }
}
