/*
 * Moves a check-in message between the CheckInMessage view model and JSON. The constructor copies
 * each field from a CheckInMessage, and Newtonsoft reads and writes the camel-case keys.
 * ConvertToMessage then builds a fresh CheckInMessage from the same fields. The only field that is
 * not copied straight across is the id: it is nullable here and becomes Guid.Empty on the way back
 * when absent.
 */
using System;
using Newtonsoft.Json;
using DalleVik.Portable.ViewModels;

namespace DalleVik.Portable.Models.DTOs.CheckInContact
{
    [JsonObject]
    public class CheckInMessageDto
    {
        public CheckInMessageDto()
        {
        }

        /// <summary>
        /// Takes its id from message.Guid; the message must not be null.
        /// </summary>
        public CheckInMessageDto(CheckInMessage message)
        {
            Id = message.Guid;
            CreationDate = message.CreationDate;
            ModificationDate = message.ModificationDate;
            DeletionDate = message.DeletionDate;
            ContactId = message.ContactId;
            Type = message.Type;
            Message = message.Message;
            Location = message.Location;
            Vehicle = message.Vehicle;
            Sender = message.Sender;
            DispatchedDate = message.DispatchedDate;
            TriggerDate = message.TriggerDate;
            AllowAsAynonymousOverride = message.AllowAsAynonymousOverride;
        }

        /// <summary>
        /// Nullable so that a message without an id can be sent or received; a JSON null or a
        /// missing key leaves it null.
        /// </summary>
        [JsonProperty("id")]
        public Guid? Id { get; set; }

        [JsonProperty("creationDate")]
        public DateTime? CreationDate { get; set; }

        [JsonProperty("modificationDate")]
        public DateTime? ModificationDate { get; set; }

        [JsonProperty("deletionDate")]
        public DateTime? DeletionDate { get; set; }

        [JsonProperty("contactId")]
        public Guid ContactId { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("location")]
        public CheckInMessageLocation Location { get; set; }

        [JsonProperty("vehicle")]
        public CheckInMessageVehicle Vehicle { get; set; }

        [JsonProperty("sender")]
        public CheckInMessageSender Sender { get; set; }

        [JsonProperty("dispatchedDate")]
        public DateTime? DispatchedDate { get; set; }

        [JsonProperty("triggerDate")]
        public DateTime? TriggerDate { get; set; }

        /// <summary>
        /// The key is spelled exactly as the property, so renaming either one changes which JSON
        /// key is read and written.
        /// </summary>
        [JsonProperty("allowAsAynonymousOverride")]
        public bool AllowAsAynonymousOverride { get; set; }

        public CheckInMessage ConvertToMessage()
        {
            var convertedMessage = new CheckInMessage();
            // A null id maps to Guid.Empty, so after conversion a missing id and an empty one
            // cannot be told apart.
            convertedMessage.Guid = Id ?? Guid.Empty;
            convertedMessage.CreationDate = CreationDate;
            convertedMessage.ModificationDate = ModificationDate;
            convertedMessage.DeletionDate = DeletionDate;
            convertedMessage.ContactId = ContactId;
            convertedMessage.Type = Type;
            convertedMessage.Message = Message;
            convertedMessage.Location = Location;
            convertedMessage.Vehicle = Vehicle;
            convertedMessage.Sender = Sender;
            convertedMessage.DispatchedDate = DispatchedDate;
            convertedMessage.TriggerDate = TriggerDate;
            convertedMessage.AllowAsAynonymousOverride = AllowAsAynonymousOverride;

            return convertedMessage;
        }
    }
}
