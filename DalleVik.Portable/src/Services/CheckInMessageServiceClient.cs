/*
 * Fetches check-in messages from the messaging API's "/messages" endpoint and converts each DTO
 * with ConvertToMessage. The list call catches every failure, logs a warning and returns an empty
 * list. The single-message call catches nothing, so a non-success status throws
 * HttpRequestException. It returns null when the body is empty or deserializes to null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.DTOs.CheckInContact;
using Splat;

namespace DalleVik.Portable.Services
{
    public class CheckInMessageServiceClient : ServiceClientBase, ICheckInMessageServiceClient, IEnableLogger
    {
        private const string ControllerName = "/messages";

        protected override Uri BaseUri => new Uri(AppConfig.MessagingApiBaseUrl);

        public CheckInMessageServiceClient(HttpClient httpClient, IAuthStateService authService) : base(httpClient, authService)
        {
        }

        /// <summary>
        /// No cancellation token is accepted, so the request cannot be cancelled from outside.
        /// </summary>
        public async Task<IEnumerable<CheckInMessage>> Get()
        {
            var messageList = new List<CheckInMessage>();
            List<CheckInMessageDto> dtoList = new List<CheckInMessageDto>();
            try
            {
                using (var response = await MakeGetRequest(ControllerName))
                {
                    response.EnsureSuccessStatusCode();

                    if (HasContent(response))
                    {
                        dtoList = await response.DeserializeResponse<List<CheckInMessageDto>>();
                        if (!Is.NullOrEmpty(dtoList))
                        {
                            messageList = dtoList.Select(dto => dto.ConvertToMessage()).ToList();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.Log().Warn($"Failed to retrieve messages. {ex.Message}");
            }

            return messageList;
        }

        public async Task<CheckInMessage> GetByMessageId(string messageId)
        {
            // messageId is inserted as it is, without URL escaping, so it must already be valid as
            // a path segment.
            var route = $"{ControllerName}/{messageId}";

            // No token source and no query string are passed. The trailing true is a flag that
            // ServiceClientBase interprets.
            using (var response = await MakeGetRequest(route, null, null, true))
            {
                response.EnsureSuccessStatusCode();

                if (HasContent(response))
                {
                    var result = await response.DeserializeResponse<CheckInMessageDto>();
                    if (result != null)
                    {
                        return result.ConvertToMessage();
                    }
                }

                return null;
            }
        }
    }
}
