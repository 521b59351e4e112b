/*
 * Declares reading check-in messages: all of them, or one by its message id.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Services
{
    public interface ICheckInMessageServiceClient
    {
        Task<IEnumerable<CheckInMessage>> Get();
        Task<CheckInMessage> GetByMessageId(string messageId);
    }
}
