/*
 * Models a diagnostic trouble code notification in the maintenance campaign, adding three string
 * fields to the vehicle-location base. Each setter ignores an equal value; otherwise it stores the
 * value, sets IsChanged and raises a property change. When the base class builds a DTO, CreateDto
 * supplies a DiagnosticTroubleNotificationDto and PopulateDto copies the three fields into a fault
 * code information object on it.
 */
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications;
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Abstractions;
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Properties;
using DalleVik.Portable.Models.Notifications.Abstractions;

namespace DalleVik.Portable.Models.Notifications
{
    public class DiagnosticTroubleNotification : VehicleLocationNotificationBase
    {
        private string spn;
        private string fmi;
        private string sourceAddress;

        public string SPN
        {
            get => spn;
            set
            {
                // String equality is by value, so assigning the same text, or null over null,
                // leaves IsChanged untouched and raises no event; the other two setters follow the
                // same rule.
                if (spn == value)
                {
                    return;
                }

                spn = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(SPN));
            }
        }

        public string FMI
        {
            get => fmi;
            set
            {
                if (fmi == value)
                {
                    return;
                }

                fmi = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(FMI));
            }
        }

        public string SourceAddress
        {
            get => sourceAddress;
            set
            {
                if (sourceAddress == value)
                {
                    return;
                }

                sourceAddress = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(SourceAddress));
            }
        }

        public DiagnosticTroubleNotification() : base(NotificationTypeEnum.DiagnosticTroubleCode,
            NotificationCampaignType.Maintenance)
        {
        }

        protected override NotificationBaseDto CreateDto()
        {
            return new DiagnosticTroubleNotificationDto();
        }

        /// <summary>
        /// SPN, FMI and SourceAddress go to the fault code information, where the DTO's
        /// PopulateModel reads them.
        /// </summary>
        protected override void PopulateDto(NotificationBaseDto notificationDto)
        {
            // Base fields are written first, and the fault code block is then added on top of
            // them.
            base.PopulateDto(notificationDto);

            // Runs only when the properties object is a FaultCodeNotificationPropertiesDto; a null
            // DTO, null properties or properties of another type leave the DTO with just the base
            // fields.
            if (notificationDto?.Properties is FaultCodeNotificationPropertiesDto propertiesDto)
            {
                // A new object is assigned on each call, so any fault code information already on
                // the DTO is replaced rather than merged.
                propertiesDto.FaultCodeInformation = new FaultCodeInformationDto { SPN = SPN, FMI = FMI, SourceAddress = SourceAddress };
            }
        }
    }
}
