/*
 * Maps an OTA update payload, with the OtaUpdate type and the Information campaign, to a
 * TalvitraDeviceUpdatedNotification. After the base populates the model, PopulateModel copies
 * cmsId onto it from the properties' catch-all AdditionalData dictionary.
 */
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Abstractions;
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Properties;
using DalleVik.Portable.Models.Notifications.Abstractions;

namespace DalleVik.Portable.Models.DTOs.TrailApi.Notifications
{
    public class TalvitraDeviceUpdatedNotificationDto : NotificationBaseDto<OtaUpdateNotificationPropertiesDto>
    {
        public TalvitraDeviceUpdatedNotificationDto() : base(NotificationTypeEnum.OtaUpdate, NotificationCampaignType.Information)
        {
        }

        protected override NotificationBase CreateModel()
        {
            return new Models.Notifications.TalvitraDeviceUpdatedNotification();
        }

        protected override void PopulateModel(NotificationBase notification)
        {
            base.PopulateModel(notification);

            if (notification == null)
            {
                return;
            }

            if (!(notification is Models.Notifications.TalvitraDeviceUpdatedNotification talvitraDeviceUpdatedNotification))
            {               
                return;
            }

            // The key is looked up among the unmapped top-level keys, not in InnerProperties. A
            // missing key, or null Properties or AdditionalData, leaves CMSID unset.
            if (Properties != null 
                && Properties.AdditionalData != null
                && Properties.AdditionalData.ContainsKey("cmsId"))
            {
                // JToken.ToString() on a string token gives the bare text without quotes, so a
                // value of abc becomes "abc". An object or array token would give its JSON text
                // instead.
                talvitraDeviceUpdatedNotification.CMSID = Properties.AdditionalData["cmsId"].ToString();
            }            
        }
    }
}
