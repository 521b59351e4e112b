/*
 * Client contract that gets templates as models but puts them as MessageTemplateDto objects.
 */
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.DTOs;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DalleVik.Portable.Services
{
    public interface IMessageTemplateServiceClient
    {
        Task<IEnumerable<MessageTemplate>> Get();
        Task Put(MessageTemplateDto dto);
    }
}
