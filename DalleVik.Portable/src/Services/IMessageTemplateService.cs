using DalleVik.Portable.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DalleVik.Portable.Services
{
    /// <summary>
    /// Message templates stored in the cloud.
    /// </summary>
    public interface IMessageTemplateService
    {
        /// <summary>
        /// Gets all message templates configured in the cloud.
        /// </summary>
        /// <returns>The list of templates</returns>
        Task<IEnumerable<MessageTemplate>> Get();

        /// <summary>
        /// Creates or updates a message template object in the cloud
        /// </summary>
        /// <returns>The template.</returns>
        Task Put(MessageTemplate messageTemplate);
    }
}
