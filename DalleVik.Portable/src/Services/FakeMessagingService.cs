/*
 * Stands in for a messaging service: the two capability checks return flags the caller sets
 * directly, and opening an email or SMS does nothing.
 */
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Services
{
    public class FakeMessagingService : IMessagingService
    {
        public bool AllowEmail { get; set; }

        public bool AllowSMS { get; set; }

        public bool CanDoEmailMessaging()
        {
            return AllowEmail;
        }

        public bool CanDoSMSMessaging()
        {
            return AllowSMS;
        }

        /// <summary>
        /// Has no effect whatever AllowEmail is set to, so callers see no outcome from opening a
        /// message.
        /// </summary>
        public void OpenEmail(EmailMessage message)
        {
        }

        public void OpenSMS(string phoneNumber, string body)
        {
        }
    }
}
