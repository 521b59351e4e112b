/*
 * Forwards calls to IMessageTemplateServiceClient. Get turns a null client result into an empty
 * sequence and copies the result into a list. Put wraps the model in a MessageTemplateDto and
 * returns no outcome, so the caller learns nothing beyond any exception the client raises.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.DTOs;

namespace DalleVik.Portable.Services
{
    public class MessageTemplateService : IMessageTemplateService
    {
        private readonly IMessageTemplateServiceClient messageTemplateServiceClient;

        public MessageTemplateService(IMessageTemplateServiceClient messageTemplateServiceClient)
        {
            this.messageTemplateServiceClient = messageTemplateServiceClient;
        }

        public async Task<IEnumerable<MessageTemplate>> Get()
        {
            var templates = (await messageTemplateServiceClient.Get())?.ToList();
            
            return templates ?? Enumerable.Empty<MessageTemplate>();
        }

        public async Task Put(MessageTemplate messageTemplate)
        {
             await messageTemplateServiceClient.Put(new MessageTemplateDto(messageTemplate));
        }
    }
}
