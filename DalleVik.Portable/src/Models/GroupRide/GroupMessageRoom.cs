/*
 * Describes a group's message room in two forms. GroupMessageRoomDto is the JSON shape with its
 * wire names, and GroupMessageRoom is the bindable model built from it by ToGroupMessageRoom. The
 * model's setters follow the shared pattern: skip equal values, otherwise set IsChanged and raise
 * a change notification. The room carries its messaging settings (version, UTF-8 flag, byte
 * limit), a NextMessagesAfter time, and the latest senders and messages.
 */
using Newtonsoft.Json;
using PropertyChanged;
using System;
using System.Collections.Generic;

namespace DalleVik.Portable.Models.GroupRide
{
    public class GroupMessageRoom : ModelBase
    {
        /// <summary>
        /// The group id lives in the inherited Guid, so GroupId and the base Guid always agree.
        /// </summary>
        public Guid GroupId
        {
            get => Guid;
            set
            {
                if (Guid == value)
                    return;
                Guid = value;
                IsChanged = true;
                OnPropertyChanged(PropertySupport.ExtractPropertyName(() => GroupId));
            }
        }
        
        int messagingVersion = 0;
        public int MessagingVersion
        {
            get
            {
                return this.messagingVersion;
            }
            set
            {
                if (this.messagingVersion == value)
					return;
				this.messagingVersion = value;
                IsChanged = true;
				OnPropertyChanged(PropertySupport.ExtractPropertyName(() => MessagingVersion));
			}
        }

        bool isUtf8 = false;
        public bool IsUtf8
        {
            get
            {
                return this.isUtf8;
            }
            set
            {
                if (this.isUtf8 == value)
					return;
				this.isUtf8 = value;
                IsChanged = true;
				OnPropertyChanged(PropertySupport.ExtractPropertyName(() => IsUtf8));
			}
        }

        /// <summary>
        /// Zero by default; this class stores the value it is given and checks nothing against it.
        /// </summary>
        int messageMaxBytes = 0;
        public int MessageMaxBytes
        {
            get
            {
                return this.messageMaxBytes;
            }
            set
            {
                if (this.messageMaxBytes == value)
					return;
				this.messageMaxBytes = value;
                IsChanged = true;
				OnPropertyChanged(PropertySupport.ExtractPropertyName(() => MessageMaxBytes));
			}
        }

        DateTime nextMessagesAfter;
        public DateTime NextMessagesAfter
        {
            get
            {
                return this.nextMessagesAfter;
            }
            set
            {
                if (DateTime.Equals(this.nextMessagesAfter , value))
					return;
				this.nextMessagesAfter = value;
                IsChanged = true;
				OnPropertyChanged(PropertySupport.ExtractPropertyName(() => NextMessagesAfter));
			}
        }

        /// <summary>
        /// Both lists start empty, but the setters accept null, so a room built from a DTO whose
        /// list came in as null holds null here. Equality is by reference, so edits made inside a
        /// list raise nothing.
        /// </summary>
        List<GroupMessageSender> lastReceivedSenders = new List<GroupMessageSender>();
        public List<GroupMessageSender> LastReceivedSenders { 
            get
            {
                return lastReceivedSenders;
            }
            set
            {
                if (object.Equals(LastReceivedSenders, value))
					return;
				lastReceivedSenders = value;
				IsChanged = true;
				OnPropertyChanged(PropertySupport.ExtractPropertyName(() => LastReceivedSenders));
			}
        }

        List<GroupMessage> lastReceivedMessages = new List<GroupMessage>();
        public List<GroupMessage> LastReceivedMessages { 
            get
            {
                return lastReceivedMessages;
            }
            set
            {
                if (object.Equals(LastReceivedMessages, value))
					return;
				lastReceivedMessages = value;
				IsChanged = true;
				OnPropertyChanged(PropertySupport.ExtractPropertyName(() => LastReceivedMessages));
			}
        }

        bool helpAlert;
        public bool HelpAlert
        {
            get
            {
                return this.helpAlert;
            }
            set
            {
                if (this.helpAlert == value)
					return;
				this.helpAlert = value;
                IsChanged = true;
				OnPropertyChanged(PropertySupport.ExtractPropertyName(() => HelpAlert));
			}
        }
    }

    public class GroupMessageRoomDto
    {
        [JsonProperty(PropertyName = "groupId")]
        public Guid GroupId { get; set; }
        
        [JsonProperty(PropertyName = "version")]
        public int MessagingVersion { get; set; } = 0;

        [JsonProperty(PropertyName = "isUtf8")]
        public bool IsUtf8 { get; set; } = false;

        [JsonProperty(PropertyName = "msgMaxBytes")]
        public int MessageMaxBytes { get; set; } = 0;

        [JsonProperty(PropertyName = "nextMessagesAfter")]
        public DateTime NextMessagesAfter { get; set; }

        [JsonProperty(PropertyName = "senders")]
        public List<GroupMessageSender> LastReceivedSenders {get;set;} = new List<GroupMessageSender>();

        [JsonProperty(PropertyName = "messages")]
        public List<GroupMessage> LastReceivedMessages {get;set;} = new List<GroupMessage>();

        /// <summary>
        /// Has no JsonProperty attribute, unlike the other members, so it gets no custom JSON name.
        /// </summary>
        public bool HelpAlert {get;set;} 

        /// <summary>
        /// Copies each value through the model's setters. Every value that differs from the model's
        /// default marks the new room as changed and raises a notification, while equal ones, such
        /// as a zero MessagingVersion, are skipped. The two lists are passed by reference, not
        /// copied, so the room and the DTO share the same list objects afterwards.
        /// </summary>
        public GroupMessageRoom ToGroupMessageRoom()
        {
            return new GroupMessageRoom
            {
                GroupId = GroupId,
                MessagingVersion = MessagingVersion,
                IsUtf8 = IsUtf8,
                MessageMaxBytes = MessageMaxBytes,
                NextMessagesAfter = NextMessagesAfter,
                LastReceivedSenders = LastReceivedSenders,
                LastReceivedMessages = LastReceivedMessages,
                HelpAlert = HelpAlert
            };
        }
    }
}
