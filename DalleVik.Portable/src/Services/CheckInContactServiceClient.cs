/*
 * Wraps the messaging API's "/contacts" endpoint and converts between ContactDto and
 * CheckInContact in both directions. The two read methods catch every exception, log a warning and
 * hand back an empty list or a blank contact, so a caller sees no difference between a failure and
 * no data. Post and Put do not catch: a 409 becomes a result that says whether the email or the
 * phone clashed, any 2xx becomes success, and any other status returns a result with Succeeded
 * left at its initial value. Delete needs a deletion date to be set first, and it treats 404, 410
 * and 204 as done.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.DTOs.CheckInContact;
using Splat;

namespace DalleVik.Portable.Services
{
    public class CheckInContactServiceClient : ServiceClientBase, ICheckInContactServiceClient, IEnableLogger
    {
        private const string ControllerName = "/contacts";

        /// <summary>
        /// The property builds a new Uri from AppConfig.MessagingApiBaseUrl on every access, so
        /// each request reads the setting as it is at that moment.
        /// </summary>
        protected override Uri BaseUri => new Uri(AppConfig.MessagingApiBaseUrl);

        public CheckInContactServiceClient(HttpClient httpClient, IAuthStateService authService) : base(httpClient, authService)
        {
        }

        /// <summary>
        /// The inherited CreateQueryString builds the query from the two filters. Because the whole
        /// call is inside the try, a non-success status, a bad body or a cancellation through
        /// tokenSource all end as a logged warning and an empty list.
        /// </summary>
        public async Task<IEnumerable<CheckInContact>> Get(DateTime? receivedAfter = null, bool includeDeleted = true, CancellationTokenSource tokenSource = null)
        {
            var conatctList = new List<CheckInContact>();
            List<ContactDto> dtoList = new List<ContactDto>();
            var qs = CreateQueryString(receivedAfter, includeDeleted);
            try
            {
                using (var response = await MakeGetRequest(ControllerName, tokenSource, qs))
                {
                    // A non-2xx status throws here, and the catch below turns it into the empty
                    // result.
                    response.EnsureSuccessStatusCode();

                    if (HasContent(response))
                    {
                        dtoList = await response.DeserializeResponse<List<ContactDto>>();
                        // A body that deserializes to null or to an empty list leaves the empty
                        // list built at the top.
                        if (!Is.NullOrEmpty(dtoList))
                        {
                            conatctList = dtoList.Select(dto => dto.ConvertToContact()).ToList();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.Log().Warn(
                    $"Failed to retrieve contact records received after '{receivedAfter}' (includeDeleted='{includeDeleted}').  {ex.Message}");
            }

            return conatctList;
        }

        /// <summary>
        /// A failure, an empty body or a null body all return the new, blank CheckInContact rather
        /// than null, so callers must inspect its fields to detect a miss.
        /// </summary>
        public async Task<CheckInContact> GetByContactId(Guid contactId, CancellationTokenSource tokenSource = null)
        {
            var dto = new ContactDto();
            var contact = new CheckInContact();
            var route = $"{ControllerName}/{contactId.ToString()}";

            try
            {
                using (var response = await MakeGetRequest(route, tokenSource))
                {
                    response.EnsureSuccessStatusCode();

                    if (HasContent(response))
                    {
                        dto = await response.DeserializeResponse<ContactDto>();
                        if (dto != null)
                        {
                            contact = dto.ConvertToContact();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.Log().Warn(ex);
            }

            return contact;
        }

        /// <summary>
        /// Nothing here is caught, so network errors from MakePostRequest reach the caller. Only
        /// the status decides the returned result.
        /// </summary>
        public async Task<CheckInContactResult> Post(CheckInContact contact, CancellationTokenSource tokenSource = null)
        {
            if (contact == null)
            {
                throw new ArgumentNullException();
            }

            var result = new CheckInContactResult();

            var createDto = new ContactDto(contact);
            var route = $"{ControllerName}";

            using (var response = await MakePostRequest(route, createDto, tokenSource))
            {
                // A 409 body reports which of email and phone is already in use. Since 409 is not
                // a success code, the check below cannot then set Succeeded to true.
                if (response.StatusCode == HttpStatusCode.Conflict)
                {
                    var conflictValidationResponse = await response.DeserializeResponse<CheckInContactConflictResponseDto>();
                    result.Succeeded = false;
                    result.IsEmailUsed = conflictValidationResponse.IsEmailUsed;
                    result.IsPhoneUsed = conflictValidationResponse.IsPhoneUsed;
                }
                // Any other non-2xx status, such as 400 or 500, raises nothing and leaves
                // Succeeded at the value CheckInContactResult starts with.
                if (response.IsSuccessStatusCode)
                {
                    result.Succeeded = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Same status handling as Post, but the request is sent to "/contacts/{Guid}". The route
        /// is formatted with the invariant culture so it does not depend on the device locale.
        /// </summary>
        public async Task<CheckInContactResult> Put(CheckInContact contact, CancellationTokenSource tokenSource = null)
        {
            if (contact == null)
            {
                throw new ArgumentNullException();
            }

            var result = new CheckInContactResult();

            var updateDto = new ContactDto(contact);
            var route = string.Format(CultureInfo.InvariantCulture, "{0}/{1}", ControllerName, contact.Guid.ToString());
            using (var response = await MakePutRequest(route, updateDto, tokenSource))
            {
                if (response.StatusCode == HttpStatusCode.Conflict)
                {
                    var conflictValidationResponse = await response.DeserializeResponse<CheckInContactConflictResponseDto>();
                    result.Succeeded = false;
                    result.IsEmailUsed = conflictValidationResponse.IsEmailUsed;
                    result.IsPhoneUsed = conflictValidationResponse.IsPhoneUsed;
                }
                if (response.IsSuccessStatusCode)
                {
                    result.Succeeded = true;
                }
            }

            return result;
        }

        /// <summary>
        /// The deletion date is a precondition only: the local record must already be marked
        /// deleted, but only the route and the token source are passed to MakeDeleteRequest. The
        /// route uses contact.GuidKey, while Put uses contact.Guid.
        /// </summary>
        public async Task Delete(CheckInContact contact, CancellationTokenSource tokenSource = null)
        {
            if (contact == null)
            {
                throw new ArgumentNullException();
            }

            if (contact.DeletionDate == null)
            {
                throw new InvalidOperationException("Attempting delete without deletion date.");
            }

            using (var response = await MakeDeleteRequest(string.Format(CultureInfo.InvariantCulture, "{0}/{1}", ControllerName, contact.GuidKey), tokenSource))
            {
                // 410 and 404 mean the contact is already gone on the server, and 204 is the
                // normal reply, so all three count as success. Any other non-2xx throws
                // HttpRequestException from EnsureSuccessStatusCode to the caller.
                if (response.StatusCode == HttpStatusCode.Gone ||
                    response.StatusCode == HttpStatusCode.NotFound ||
                    response.StatusCode == HttpStatusCode.NoContent)
                {
                    return;
                }

                response.EnsureSuccessStatusCode();
            }
        }
    }
}
