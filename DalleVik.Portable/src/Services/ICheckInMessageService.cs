/*
 * Reads check-in messages asynchronously, either one by its string id or all of them.
 */
using DalleVik.Portable.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DalleVik.Portable.Services
{
    public interface ICheckInMessageService
    {
        Task<CheckInMessage> GetMessage(string messageId);
        Task<IEnumerable<CheckInMessage>> GetAllMessages();
    }
}
