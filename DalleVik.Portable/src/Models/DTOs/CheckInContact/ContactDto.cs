/*
 * Carries a check-in contact between the CheckInContact model and JSON. The constructor copies the
 * contact's fields, and ConvertToContact creates a new CheckInContact from them, turning a null id
 * into Guid.Empty. The full name DalleVik.Portable.Models.CheckInContact is needed because inside
 * this namespace the simple name CheckInContact resolves to the namespace itself.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Models.DTOs.CheckInContact
{
    [JsonObject]
    public class ContactDto
    {
        public ContactDto()
        {
        }

        public ContactDto(DalleVik.Portable.Models.CheckInContact contact)
        {
            Id = contact.Guid;
            FirstName = contact.FirstName;
            LastName = contact.LastName;
            RiderId = contact.RiderId;
            Types = contact.Types;

            CreationDate = contact.CreationDate;
            DeletionDate = contact.DeletionDate;
            ModificationDate = contact.ModificationDate;

            Email = contact.Email;
            Phone = contact.Phone;
        }

        /// <summary>
        /// Nullable so a new contact can be sent without an id; ConvertToContact swaps null for
        /// Guid.Empty.
        /// </summary>
        [JsonProperty("id")]
        public Guid? Id { get; set; }

        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        [JsonProperty("lastName")]
        public string LastName { get; set; }

        [JsonProperty("riderId")]
        public string RiderId { get; set; }

        /// <summary>
        /// Read from a JSON array of strings under "types"; a missing key leaves it null.
        /// </summary>
        [JsonProperty("types")]
        public List<string> Types { get; set; }

        [JsonProperty("creationDate")]
        public DateTime? CreationDate { get; set; }

        [JsonProperty("deletionDate")]
        public DateTime? DeletionDate { get; set; }

        [JsonProperty("modificationDate")]
        public DateTime? ModificationDate { get; set; }

        /// <summary>
        /// Email and Phone use model types directly rather than separate DTOs, so their JSON shape
        /// follows those classes.
        /// </summary>
        [JsonProperty("email")]
        public CheckInContactEmail Email { get; set; }

        [JsonProperty("phone")]
        public CheckInContactPhone Phone { get; set; }

        public DalleVik.Portable.Models.CheckInContact ConvertToContact()
        {
            var contact = new DalleVik.Portable.Models.CheckInContact();
            contact.Guid = Id ?? Guid.Empty;
            contact.FirstName = FirstName;
            contact.LastName = LastName;
            contact.RiderId = RiderId;
            contact.Types = Types;
            contact.CreationDate = CreationDate;
            contact.DeletionDate = DeletionDate;
            contact.ModificationDate = ModificationDate;
            contact.Email = Email;
            contact.Phone = Phone;

            return contact;
        }
    }
}
