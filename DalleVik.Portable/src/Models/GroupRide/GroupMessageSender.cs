/*
 * Describes one sender in a group's messaging as a JSON-mapped object: identity fields (sender,
 * rider and device), a handle, a color, and per-sender text settings. Every setter only stores the
 * value, skipping it when it equals the current one. This class does not derive from ModelBase, so
 * nothing here sets IsChanged.
 */
using Newtonsoft.Json;
using PropertyChanged;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace DalleVik.Portable.Models.GroupRide
{
    public class GroupMessageSender : INotifyPropertyChanged
    {        
        public event PropertyChangedEventHandler PropertyChanged;

        Guid senderId;
        [JsonProperty(PropertyName = "senderId")]
        public Guid SenderId { 
            get
            {
                return senderId;
            }
            set
            {
                if(senderId == value)
                    return;
                senderId = value;
            }
        }

        /// <summary>
        /// String members start as empty strings, but JSON or callers may still assign null; the
        /// static ordinal comparison handles null on either side.
        /// </summary>
        string riderId =string.Empty;
        [JsonProperty(PropertyName = "riderId")]
        public string RiderId {
            get
            {
                return riderId;
            }
            set
            {
                if(string.Equals(riderId , value, StringComparison.Ordinal))
                    return;
                riderId = value;
            }
        }

        string deviceId = string.Empty;
        [JsonProperty(PropertyName = "deviceId")]
        public string DeviceId {
            get
            {
                return deviceId;
            }
            set
            {
                if(string.Equals(deviceId , value, StringComparison.Ordinal))
                    return;
                deviceId = value;
            }
        }

        /// <summary>
        /// Defaults to DeviceType.Unknown until JSON or a caller sets it.
        /// </summary>
        DeviceType deviceType = DeviceType.Unknown;
        [JsonProperty(PropertyName = "deviceType")]
        public DeviceType DeviceType {
            get
            {
                return deviceType;
            }
            set
            {
                if(deviceType == value)
                    return;
                deviceType = value;
            }
        }

        string deviceName = string.Empty;
        [JsonProperty(PropertyName = "deviceName")]
        public string DeviceName { 
            get
            {
                return deviceName;
            }
            set
            {
                if(string.Equals(deviceName , value, StringComparison.Ordinal))
                    return;
                deviceName = value;
            }
        }

        string handle = string.Empty;
        [JsonProperty(PropertyName = "handle")]
        public string Handle { 
            get
            {
                return handle;
            }
            set
            {
                if(string.Equals(handle, value, StringComparison.Ordinal))
                    return;
                handle = value;
            }
        }

        string vehicleToVehicleId = string.Empty;
        [JsonProperty(PropertyName = "v2vId")]
        public string VehicleToVehicleId { 
            get
            {
                return vehicleToVehicleId;
            }
            set
            {
                if(string.Equals(vehicleToVehicleId, value, StringComparison.Ordinal))
                    return;
                vehicleToVehicleId = value;
            }
        }

        /// <summary>
        /// Serialized as "color"; only this enum value is stored, and Color below is derived from
        /// it.
        /// </summary>
        EntityColor entityColor;
        [JsonProperty(PropertyName = "color")]
        public EntityColor EntityColor {
            get
            {
                return entityColor;
            }
            set
            {
                if(entityColor == value)
                    return;
                entityColor = value;
            }
        }        

        /// <summary>
        /// Neither serialized nor cached: each read maps EntityColor through
        /// ColorPalette.EntityColor to a Xamarin.Forms.Color, so it follows EntityColor without a
        /// field of its own.
        /// </summary>
        [JsonIgnore]
        public Xamarin.Forms.Color Color
        {
            get => ColorPalette.EntityColor(this.EntityColor);
        }        


        /// <summary>
        /// Per-sender counterparts of the room's IsUtf8 and MessageMaxBytes, read from "isUtf8" and
        /// "msgMaxBytes"; they default to false and 0.
        /// </summary>
        bool isUtf8;
        [JsonProperty(PropertyName = "isUtf8")]
        public bool IsUtf8 { 
            get
            {
                return isUtf8;
            }
            set
            {
                if(isUtf8 == value)
                    return;
                isUtf8 = value;
            }
        }

        int messageMaxBytes;
        [JsonProperty(PropertyName = "msgMaxBytes")]
        public int MessageMaxBytes { 
            get
            {
                return messageMaxBytes;
            }
            set
            {
                if(messageMaxBytes == value)
                    return;
                messageMaxBytes = value;
            }
        }

        /// <summary>
        /// A plain Guid, unlike GroupMessage.RelayedBySenderId, so an absent value reads as
        /// Guid.Empty rather than null.
        /// </summary>
        Guid relayedById ;
        [JsonProperty(PropertyName = "relayedById")]
        public Guid RelayedById { 
            get
            {
                return relayedById;
            }
            set
            {
                if(relayedById == value)
                    return;
                relayedById = value;
            }
        }

        /// <summary>
        /// Starts as an empty list. The setter compares references, so a new list with equal
        /// contents replaces it, while in-place edits never pass through the setter.
        /// </summary>
        List<string> faults = new List<string>();
        [JsonProperty(PropertyName = "faults")]
        public List<string> Faults {
            get
            {
                return faults;
            }
            set
            {
                if(object.Equals(Faults, value))
                    return;
                faults = value;
            }
        }
    }
}
