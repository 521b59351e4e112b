/*
 * Manages check-in contacts asynchronously: listing them, fetching one by string id, creating,
 * updating and deleting. Create and update return a CheckInContactResult rather than the contact,
 * and OnCheckInContactUpdated passes a CheckInContact to subscribers.
 */
using DalleVik.Portable.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DalleVik.Portable.Services
{
    public interface ICheckInContactService
    {
        event EventHandler<CheckInContact> OnCheckInContactUpdated;
        Task<IEnumerable<CheckInContact>> GetCheckInContacts();
        Task<CheckInContact> GetCheckInContact(string checkInContactId);
        Task<CheckInContactResult> CreateCheckInContact(CheckInContact checkInContact);
        Task<CheckInContactResult> UpdateCheckInContact(CheckInContact checkInContact);
        Task DeleteCheckInContact(CheckInContact checkInContact);
    }
}
