/*
 * Forwards calls to ICheckInMessageServiceClient. GetAllMessages turns a null result into an empty
 * sequence and copies the result into a list. GetMessage returns exactly what the client gives,
 * including null, and lets the client's exceptions reach the caller.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Services
{
    public class CheckInMessageService : ICheckInMessageService
    {
        private readonly ICheckInMessageServiceClient messageServiceClient;

        public CheckInMessageService(ICheckInMessageServiceClient messageServiceClient)
        {
            this.messageServiceClient = messageServiceClient;
        }

        public async Task<IEnumerable<CheckInMessage>> GetAllMessages()
        {
            var messages = (await messageServiceClient.Get())?.ToList();
            return  messages ?? Enumerable.Empty<CheckInMessage>();
        }

        public async Task<CheckInMessage> GetMessage(string messageId)
        {
            return await messageServiceClient.GetByMessageId(messageId);
        }
    }
}
