/*
 * Thin layer over the check-in contact client that normalises its results and raises
 * OnCheckInContactUpdated after creates and deletes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net.Http.Headers;

using FFImageLoading;

using System.Linq;
using System.Net.Http;
using DalleVik.Portable.Graphics;

using System.Reactive.Linq;
using DalleVik.Portable.Models.DTOs;
using DalleVik.Portable.Exceptions;
using System.Runtime.CompilerServices;
using DalleVik.Portable.Extensions;
using System.Threading.Tasks.Sources;
using DalleVik.Portable.Models;

using DalleVik.Portable.Synchronizer2;

namespace DalleVik.Portable.Services
{
    public class CheckInContactService
        : ICheckInContactService
    {
        private readonly ICheckInContactServiceClient checkInContactServiceClient;

        public CheckInContactService(ICheckInContactServiceClient checkInContactServiceClient)
        {
            this.checkInContactServiceClient = checkInContactServiceClient;
        }

        public async Task<CheckInContactResult> CreateCheckInContact(CheckInContact checkInContact)
        {
            var result = await checkInContactServiceClient.Post(checkInContact);
            OnCheckInContactUpdated?.Invoke(this, checkInContact);
            return result;
        }

        public async Task DeleteCheckInContact(CheckInContact checkInContact)
        {
            // Stamped in local time on the caller's object before the client call, so that object
            // carries the date even if the delete then fails.
            checkInContact.DeletionDate = DateTime.Now;
            await checkInContactServiceClient.Delete(checkInContact);
            OnCheckInContactUpdated?.Invoke(this, checkInContact);
        }

        public async Task<IEnumerable<CheckInContact>> GetCheckInContacts()
        {
            // Deleted contacts are requested as well, so the result includes contacts marked as
            // deleted.
            var dtos = await checkInContactServiceClient.Get(getDeleted: true);

            var contacts = dtos?.ToList();

            // A null client result becomes an empty sequence, so callers never receive null.
            return contacts ?? Enumerable.Empty<CheckInContact>();
        }

        public async Task<CheckInContact> GetCheckInContact(string checkInContactId)
        {
            var contacts = await GetCheckInContacts();

            // Fetches the whole list on every call, and returns null when no GuidKey matches.
            return contacts.FirstOrDefault(c => c.GuidKey == checkInContactId);
        }

        public Task<CheckInContactResult> UpdateCheckInContact(CheckInContact checkInContact)
        {
            // Unlike create and delete, an update raises no OnCheckInContactUpdated event.
            return checkInContactServiceClient.Put(checkInContact);
        }

        public event EventHandler<CheckInContact> OnCheckInContactUpdated;
    }
}
