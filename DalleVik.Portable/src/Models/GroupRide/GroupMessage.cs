/*
 * Holds one group-ride chat message as a bindable model. Each setter ignores a value equal to the
 * current one; otherwise it stores the value, sets the inherited IsChanged flag and raises a
 * property-change notification, so views and change tracking follow edits. Times are kept as
 * Unix-millisecond longs for JSON and exposed as DateTime views that convert through SyncTime on
 * every read. Some properties are derived from others: the DateTime views come from the seeds, and
 * LocalSenderHandle comes from SentByMe and Sender. The setters of those sources therefore also
 * announce the derived names. ToNewGroupMessageDto turns the message into the outgoing DTO.
 */
using Newtonsoft.Json;
using PropertyChanged;
using System;
using System.Collections.Generic;
using DalleVik.Portable.Models.DTOs.GroupRide;
using DalleVik.Portable.Services;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Models.GroupRide
{
    public class GroupMessage : ModelBase
    {
        /// <summary>
        /// The id is kept in the inherited Guid rather than in a field of its own, so MessageId and
        /// the base Guid always read the same value.
        /// </summary>
        [JsonProperty(PropertyName = "messageId")]
        public Guid MessageId
        {
			get => Guid;
			set
			{
				if (Guid == value)
					return;
				Guid = value;
                IsChanged = true;
				OnPropertyChanged(PropertySupport.ExtractPropertyName(() => MessageId));
			}
		}       

        Guid groupId;
        public Guid GroupId { 
            get
            {
                return this.groupId;
            }
            set
            {
                if (this.groupId == value)
					return;
				this.groupId = value;
                IsChanged = true;
				OnPropertyChanged(PropertySupport.ExtractPropertyName(() => GroupId));
			}
        }

        /// <summary>
        /// Receive time in Unix milliseconds; this long, not the DateTime view, is what JSON reads
        /// and writes under "receivedAt".
        /// </summary>
        long receivedAtSeed;
        [JsonProperty(PropertyName = "receivedAt")]
        public long ReceivedAtSeed
        {
            get
            {
                return receivedAtSeed;
            }
            set
            {
                if (receivedAtSeed == value)
					return;
				receivedAtSeed = value;
                IsChanged = true;
				// ReceivedAt is announced as well because its value is computed from this field;
				// without it, bindings to the DateTime would keep showing the old time.
				OnPropertyChanged(PropertySupport.ExtractPropertyName(() => ReceivedAt));
                OnPropertyChanged(PropertySupport.ExtractPropertyName(() => ReceivedAtSeed));
            }
        }

        /// <summary>
        /// Neither serialized nor stored: every read converts ReceivedAtSeed, and writes go back
        /// into the seed through its setter, so the seed stays the only stored value.
        /// </summary>
        [JsonIgnore]
        public DateTime ReceivedAt
        {
            get
            {
                return SyncTime.FromUnixMilliseconds(ReceivedAtSeed);
            }
            set
            {
                if (ReceivedAt == value)
					return;

                ReceivedAtSeed = (long)SyncTime.ToUnixMilliseconds(value);
                IsChanged = true;
				OnPropertyChanged(PropertySupport.ExtractPropertyName(() => ReceivedAt));
            }
        }

        /// <summary>
        /// Send time in Unix milliseconds, serialized as "sentAt" and copied unchanged into the
        /// outgoing DTO; SentAt is its DateTime view and works the same way as ReceivedAt.
        /// </summary>
        long sentAtSeed;
        [JsonProperty(PropertyName = "sentAt")]
        public long SentAtSeed
        {
            get
            {
                return sentAtSeed;
            }
            set
            {
                if (sentAtSeed == value)
					return;
				sentAtSeed = value;
                IsChanged = true;
				OnPropertyChanged(PropertySupport.ExtractPropertyName(() => SentAt));
                OnPropertyChanged(PropertySupport.ExtractPropertyName(() => SentAtSeed));
            }
        }

        [JsonIgnore]
        public DateTime SentAt
        {
            get
            {
                return SyncTime.FromUnixMilliseconds(SentAtSeed);
            }
            set
            {
                if (SentAt == value)
					return;

                SentAtSeed = (long)SyncTime.ToUnixMilliseconds(value);
                IsChanged = true;
				OnPropertyChanged(PropertySupport.ExtractPropertyName(() => SentAt));
            }
        }

        List<string> messageSegments;
        [JsonProperty(PropertyName = "messageSegments")]
        public List<string> MessageSegments
        {
            get
            {
                return messageSegments;
            }
            set
            {
                // object.Equals on a List compares references. Assigning a new list with the same
                // text counts as a change, while adding to or removing from the current list
                // raises no notification and leaves IsChanged untouched.
                if (object.Equals(MessageSegments, value))
					return;
				messageSegments = value;
                IsChanged = true;
				OnPropertyChanged(PropertySupport.ExtractPropertyName(() => MessageSegments));
            }
        }

        Guid fromSenderId;
        [JsonProperty(PropertyName = "fromSenderId")]
        public Guid FromSenderId {
            get
            {
                return this.fromSenderId;
            }
            set
            {
                if (this.fromSenderId == value)
					return;
				this.fromSenderId = value;
                IsChanged = true;
				OnPropertyChanged(PropertySupport.ExtractPropertyName(() => FromSenderId));
			}
        }

        /// <summary>
        /// Nullable, unlike FromSenderId, so JSON can carry no value here; null and any Guid
        /// compare unequal, so switching between them counts as a change.
        /// </summary>
        Guid? relayedBySenderId;
        [JsonProperty(PropertyName = "relayedBySenderId")]
        public Guid? RelayedBySenderId { 
            get
            {
                return this.relayedBySenderId;
            }
            set
            {
                if (this.relayedBySenderId == value)
					return;
				this.relayedBySenderId = value;
                IsChanged = true;
				OnPropertyChanged(PropertySupport.ExtractPropertyName(() => RelayedBySenderId));
			}
        }


        /// <summary>
        /// Coordinates default to 0.0, and ToNewGroupMessageDto treats the pair (0.0, 0.0) as no
        /// position.
        /// </summary>
        double latitude;
        [JsonProperty(PropertyName = "lat")]
        public double Latitude { 
            get
            {
                return this.latitude;
            }
            set
            {
                if (this.latitude == value)
					return;
				this.latitude = value;
                IsChanged = true;
				OnPropertyChanged(PropertySupport.ExtractPropertyName(() => Latitude));
			}
        }

        double longitude;
        [JsonProperty(PropertyName = "lon")]
        public double Longitude { 
            get
            {
                return this.longitude;
            }
            set
            {
                if (this.longitude == value)
					return;
				this.longitude = value;
                IsChanged = true;
				OnPropertyChanged(PropertySupport.ExtractPropertyName(() => Longitude));
			}
        }

        bool sentByMe;
        [JsonProperty(PropertyName = "sentByMe")]
        public bool SentByMe
        {
            get
            {
                return this.sentByMe;
            }
            set
            {
                if (this.sentByMe == value)
					return;
				this.sentByMe = value;
                IsChanged = true;
                // LocalSenderHandle is computed from this flag, so it is announced too.
                OnPropertyChanged(PropertySupport.ExtractPropertyName(() => LocalSenderHandle));
				OnPropertyChanged(PropertySupport.ExtractPropertyName(() => SentByMe));
			}
        }

        GroupMessageSender sender;
        public GroupMessageSender Sender 
        { 
            get
            {
                return this.sender;
            }
            set
            {
                // GroupMessageSender does not override Equals, so this is a reference check: a
                // different instance with identical fields still replaces the sender and notifies.
                if (object.Equals(this.sender, value))
					return;
				this.sender = value;
                IsChanged = true;
                OnPropertyChanged(PropertySupport.ExtractPropertyName(() => LocalSenderHandle));
				OnPropertyChanged(PropertySupport.ExtractPropertyName(() => Sender));
			}
        }

        /// <summary>
        /// Read-only and computed on each read. When SentByMe is true it returns the
        /// GroupMessagingSenderYou resource string; otherwise it returns the sender's Handle, or
        /// null when no Sender is set. It raises no notification itself, because the SentByMe and
        /// Sender setters announce it.
        /// </summary>
        public string LocalSenderHandle { get => SentByMe ? (StringResources.GroupMessagingSenderYou) : (Sender?.Handle); }

        /// <summary>
        /// Starts empty rather than null; the setter compares ordinally, so a change only in letter
        /// case still counts as a change.
        /// </summary>
        string errorStateMessage = string.Empty;

        bool isInErrorState;
        public bool IsInErrorState
        {
            get
            {
                return this.isInErrorState;
            }
            set
            {
                if (this.isInErrorState == value)
					return;
				this.isInErrorState = value;
                IsChanged = true;
				OnPropertyChanged(PropertySupport.ExtractPropertyName(() => IsInErrorState));
			}
        }

        public string ErrorStateMessage
        {
            get
            {
                return this.errorStateMessage;
            }
            set
            {
                if (string.Equals(this.errorStateMessage , value, StringComparison.Ordinal))
					return;
				this.errorStateMessage = value;
                IsChanged = true;
				OnPropertyChanged(PropertySupport.ExtractPropertyName(() => ErrorStateMessage));
			}
        }

        /// <summary>
        /// Defaults to true, unlike the other flags of this class, which start false.
        /// </summary>
        bool showSenderInfo = true;
        public bool ShowSenderInfo
        {
            get
            {
                return this.showSenderInfo;
            }
            set
            {
                if (this.showSenderInfo == value)
					return;
				this.showSenderInfo = value;
                IsChanged = true;
				OnPropertyChanged(PropertySupport.ExtractPropertyName(() => ShowSenderInfo));
			}
        }

        bool isHelpAlert;
        public bool IsHelpAlert
        {
            get
            {
                return this.isHelpAlert;
            }
            set
            {
                if (this.isHelpAlert == value)
					return;
				this.isHelpAlert = value;
                IsChanged = true;
				OnPropertyChanged(PropertySupport.ExtractPropertyName(() => IsHelpAlert));
			}
        }

        bool isHelpAlertCanceled;
        public bool IsHelpAlertCanceled
        {
            get => isHelpAlertCanceled;
            set
            {
                if (isHelpAlertCanceled == value)
                    return;
                isHelpAlertCanceled = value;
                IsChanged = true;
                OnPropertyChanged(PropertySupport.ExtractPropertyName(() => IsHelpAlertCanceled));
            }
        }

        bool isDelivered;
        public bool IsDelivered
        {
            get
            {
                return this.isDelivered;
            }
            set
            {
                if (this.isDelivered == value)
					return;
				this.isDelivered = value;
                IsChanged = true;
				OnPropertyChanged(PropertySupport.ExtractPropertyName(() => IsDelivered));
			}
        }

        /// <summary>
        /// Builds the payload for sending: one MessageDto wrapped in a one-item Messages array,
        /// plus the group id. Only the id, segments, send time and position go out; receive time,
        /// sender fields and the state flags are left behind. Segments are copied into a new array,
        /// or sent as null when MessageSegments is null.
        /// </summary>
        public NewGroupMessageDto ToNewGroupMessageDto()
        {
            return new NewGroupMessageDto
            {               
                GroupdId= GroupId,
                Messages = new[] {
                    new NewGroupMessageDto.MessageDto()
                    {
                       MessageId = MessageId,
                       MessageSegments = MessageSegments?.ToArray(),
                       SentAt = SentAtSeed,
                       Latitude = Latitude != 0.0 || Longitude != 0.0 ? Latitude : (double?)null,
                       Longitude = Latitude != 0.0 || Longitude != 0.0 ? Longitude : (double?)null,  
                    }
                }
            };
        }
    }
}
