/*
 * HTTP client for the messaging API's "/message-templates" endpoint. Get catches every failure,
 * logs a warning and returns an empty list, otherwise converting each DTO with
 * ConvertToMessageTemplate. Put sends the DTO to the collection route with no id in the path. It
 * then disposes the response unread, so its status is never checked and only exceptions from
 * MakePutRequest reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.DTOs;
using Splat;

namespace DalleVik.Portable.Services
{
    public class MessageTemplateServiceClient : ServiceClientBase, IMessageTemplateServiceClient, IEnableLogger
    {
        protected override Uri BaseUri => new Uri(AppConfig.MessagingApiBaseUrl);

        /// <summary>
        /// This route is a writable instance field, unlike the const ControllerName in the other
        /// clients, but it is only read here.
        /// </summary>
        private string controllerName = "/message-templates";

        public MessageTemplateServiceClient(HttpClient httpClient, IAuthStateService authService) : base(httpClient, authService)
        {
        }

        public async Task<IEnumerable<MessageTemplate>> Get()
        {
            var templateList = new List<MessageTemplate>();
            List<MessageTemplateDto> dtoList = new List<MessageTemplateDto>();
            try
            {
                using (var response = await MakeGetRequest(controllerName))
                {
                    response.EnsureSuccessStatusCode();

                    if (HasContent(response))
                    {
                        // A null or empty body leaves the empty list created above.
                        dtoList = await response.DeserializeResponse<List<MessageTemplateDto>>();
                        if (!Is.NullOrEmpty(dtoList))
                        {
                            templateList = dtoList.Select(dto => dto.ConvertToMessageTemplate()).ToList();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.Log().Warn($"Failed to retrieve message template. {ex.Message}");
            }

            return templateList;
        }

        public async Task Put(MessageTemplateDto dto)
        {
            // The empty using block exists only to dispose the response.
            using (var response = await MakePutRequest(controllerName, dto))
            {
            }
        }
    }
}
