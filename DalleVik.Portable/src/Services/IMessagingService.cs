using DalleVik.Portable.Models;

namespace DalleVik.Portable.Services
{
    ///<summary>
    /// Messaging services that should access the phone email/SMS/etc...
    ///</summary>
    public interface IMessagingService
    {
        /// <summary>
        /// Check these before opening email or SMS, since the device may lack support for either.
        /// </summary>
        bool CanDoEmailMessaging();
        bool CanDoSMSMessaging();
        void OpenEmail(EmailMessage message);
        void OpenSMS(string phoneNumber, string body);
    }
}
