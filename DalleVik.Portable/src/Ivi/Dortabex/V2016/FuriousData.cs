/*
 * Holds a device-info receipt, two arrays of Models.FuriousPOI and a byte counter, and declares
 * the protobuf-net message contracts for device info, lists and variables as nested classes.
 * Request classes implement IFuriousRequest and report a fixed MessageTypes value that is not
 * serialized. Receipt classes implement IFuriousReceipt and carry a nullable MessageStatus at tag
 * 1. The ProtoMember tag numbers, not the order of declaration, set the wire layout, so
 * renumbering a tag breaks reading of data already encoded. List messages carry their rows as raw
 * ListData bytes with a Compressed flag, and their ToString output shortens those bytes through
 * the shared Summary helper.
 */
using System;
using System.Linq;
using DalleVik.Portable.Extensions;

namespace DalleVik.Portable.Ivi.Dortabex.V2016
{
	/// <summary>
	/// FuriousData has no ProtoContract attribute, so only its nested classes are protobuf
	/// contracts. A new instance has all reference properties null and BytesRead at zero, and
	/// nothing in this class fills them.
	/// </summary>
	public class FuriousData
	{
		public FuriousData ()
		{
            // This matches the default for a long field; it is the only state the constructor
            // sets.
            this.BytesRead = 0;
		}

        /// <summary>
        /// Typed as the nested receipt below, so it exposes the version, name, serial and map
        /// fields of that reply; it stays null until assigned.
        /// </summary>
        public GetDeviceInfoMessageReceipt DeviceInfo { get; set; }

        /// <summary>
        /// Buddies and Waypoints share the element type Models.FuriousPOI; both are plain
        /// properties and are not part of any contract here.
        /// </summary>
        public Models.FuriousPOI[] Buddies { get; set; }

        public Models.FuriousPOI[] Waypoints { get; set; }


        #region helper classes/enums/etc
        #region helper classes

        /// <summary>
        /// The only serialized member uses tag 2, so tag 1 never appears in this message's
        /// encoding.
        /// </summary>
        [ProtoBuf.ProtoContract ()]
        public class GetDeviceInfoMessage : IFuriousRequest {
            /// <summary>
            /// Not marked ProtoMember, so it is left out of the serialized body; each instance
            /// always returns the same MessageTypes value.
            /// </summary>
            public MessageTypes MessageType { get { return MessageTypes.GetDeviceInfoMessage; } }
            
            [ProtoBuf.ProtoMember (2)]
            public string UnlockKey { get; set; }

            public override string ToString ()
            {
                return string.Format ("[GetDeviceInfoMessage: UnlockKey={0}, MessageType={1}]", UnlockKey, MessageType);
            }
        }

        /// <summary>
        /// Each member is nullable or a reference, so a tag absent from the input leaves the
        /// property null rather than a default such as 0 or false.
        /// </summary>
        [ProtoBuf.ProtoContract()]
        public class GetDeviceInfoMessageReceipt : IFuriousReceipt {
            [ProtoBuf.ProtoMember(1)]
            public MessageStatus? Status { get; set; }

            [ProtoBuf.ProtoMember(2)]
            public string ApplicationVersion { get; set; }

            [ProtoBuf.ProtoMember(3)]
            public string OSVersion { get; set; }

            [ProtoBuf.ProtoMember(4)]
            public string ConfigurationVersion { get; set; }

            [ProtoBuf.ProtoMember(5)]
            public string LoaderVersion { get; set; }

            [ProtoBuf.ProtoMember(6)]
            public string ConfigurationID { get; set; }

            [ProtoBuf.ProtoMember(7)]
            public string ConfigurationTitle { get; set; }

            [ProtoBuf.ProtoMember(8)]
            public string ConfigurationSignature { get; set; }

            [ProtoBuf.ProtoMember(9)]
            public string DeviceName { get; set; }

            [ProtoBuf.ProtoMember(10)]
            public string DeviceFamily { get; set; }

            [ProtoBuf.ProtoMember(11)]
            public string SerialNumber { get; set; }

            [ProtoBuf.ProtoMember(12)]
            public int? MaxBufferSize { get; set; }

            [ProtoBuf.ProtoMember(13)]
            public int? NegotiatedDataTimeout { get; set; }

            /// <summary>
            /// The three maps are repeated fields of nested contracts, each entry pairing an int
            /// Key with a Name.
            /// </summary>
            [ProtoBuf.ProtoMember(14)]
            public VariableInfo[] VariableMap { get; set; }

            [ProtoBuf.ProtoMember(15)]
            public StringInfo[] StringMap { get; set; }

            [ProtoBuf.ProtoMember(16)]
            public EventInfo[] EventMap { get; set; }

            public override string ToString ()
            {
                // VariableMap and StringMap are joined with commas, and null is swapped for an
                // empty array so they print as empty brackets; EventMap is passed as is, so it
                // prints through the array's own ToString.
                return string.Format ("[GetDeviceInfoMessageReceipt: Status={0}, ApplicationVersion={1}, OSVersion={2}, ConfigurationVersion={3}, " +
                                      "LoaderVersion={4}, ConfigurationID={5}, ConfigurationTitle={6}, ConfigurationSignature={7}, DeviceName={8}, DeviceFamily={9}, " +
                                      "SerialNumber={10}, MaxBufferSize={11}, NegotiatedDataTimeout={12}, VariableMap=[{13}], StringMap=[{14}], EventMap={15}]", 
                                      Status, ApplicationVersion, OSVersion, ConfigurationVersion, LoaderVersion, ConfigurationID, ConfigurationTitle, 
                                      ConfigurationSignature, DeviceName, DeviceFamily, SerialNumber, MaxBufferSize, NegotiatedDataTimeout, 
                                      String.Join(",", VariableMap ?? new object[0]), String.Join (",", StringMap ?? new object[0]), EventMap);
            }
        }

        /// <summary>
        /// The request carries only the list type at tag 1.
        /// </summary>
        [ProtoBuf.ProtoContract()]
        public class GetListInfoMessage : IFuriousRequest {
            public MessageTypes MessageType { get { return MessageTypes.GetListInfoMessage; } }

            [ProtoBuf.ProtoMember(1)]
            public ListManagerType? ListType { get; set; }

            public override string ToString ()
            {
                return string.Format ("[GetListInfoMessage: ListType={0}, MessageType={1}]", ListType, MessageType);
            }
        }

        /// <summary>
        /// ColumnData describes the list's columns by name, ListDataType and width, and MaxRows
        /// arrives beside them.
        /// </summary>
        [ProtoBuf.ProtoContract()]
        public class GetListInfoMessageReceipt : IFuriousReceipt {
            [ProtoBuf.ProtoMember (1)]
            public MessageStatus? Status { get; set; }

            [ProtoBuf.ProtoMember(2)]
            public int? MaxRows { get; set; }

            [ProtoBuf.ProtoMember(3)]
            public ListManagerType? ListType { get; set; }

            [ProtoBuf.ProtoMember(4)]
            public ColumnInfo[] ColumnData { get; set; }

            public override string ToString ()
            {
                // A null ColumnData prints as the word null instead of empty brackets, so a
                // missing column list can be told apart from an empty one.
                return string.Format ("[GetListInfoMessageReceipt: Status={0}, MaxRows={1}, ListType={2}, ColumnData=[{3}]]", 
                                      Status, MaxRows, ListType, ColumnData == null ? "null" : string.Join(",", ColumnData.AsEnumerable()));
            }
        }

        /// <summary>
        /// StartRow and Count select a window of rows. Compressed is bool? here, while the receipt
        /// and SetListDataMessage declare it as plain bool.
        /// </summary>
        [ProtoBuf.ProtoContract()]
        public class GetListDataMessage : IFuriousRequest {
            public MessageTypes MessageType { get { return MessageTypes.GetListDataMessage; } }

            [ProtoBuf.ProtoMember(1)]
            public ListManagerType? ListType { get; set; }

            [ProtoBuf.ProtoMember(2)]
            public int? StartRow { get; set; }

            [ProtoBuf.ProtoMember(3)]
            public int? Count { get; set; }

            [ProtoBuf.ProtoMember(4)]
            public bool? Compressed { get; set; }

            public override string ToString ()
            {
                return string.Format ("[GetListDataMessage: ListType={0}, StartRow={1}, Count={2}, Compressed={3}, MessageType={4}]", 
                                      ListType, StartRow, Count, Compressed, MessageType);
            }
        }

        /// <summary>
        /// ListData holds the row bytes exactly as received; this class neither decompresses nor
        /// parses them.
        /// </summary>
        [ProtoBuf.ProtoContract()]
        public class GetListDataMessageReceipt : IFuriousReceipt {
            [ProtoBuf.ProtoMember(1)]
            public MessageStatus? Status { get; set; }

            [ProtoBuf.ProtoMember(2)]
            public int? RowCount { get; set; }

            [ProtoBuf.ProtoMember(3)]
            public int? ListVersion { get; set; }

            [ProtoBuf.ProtoMember(4)]
            public bool Compressed { get; set; }

            [ProtoBuf.ProtoMember(5)]
            public byte[] ListData { get; set; }

            public override string ToString ()
            {
                // ListData goes through Summary, so a payload longer than five bytes prints as a
                // short digest rather than in full.
                return string.Format ("[GetListDataMessageReceipt: Status={0}, RowCount={1}, ListVersion={2}, Compressed={3}, ListData=[{4}]]", 
                                      Status, RowCount, ListVersion, Compressed, Summary (ListData));
            }
        }

        /// <summary>
        /// Carries ListVersion, a row window, an update type and the raw row bytes in tags 1 to 9.
        /// SaveList at tag 9 is not part of the ToString text.
        /// </summary>
        [ProtoBuf.ProtoContract()]
        public class SetListDataMessage : IFuriousRequest {
            public MessageTypes MessageType { get { return MessageTypes.SetListDataMessage; } }

            [ProtoBuf.ProtoMember(1)]
            public ListManagerType? ListType { get; set; }

            [ProtoBuf.ProtoMember(2)]
            public int? ListVersion { get; set; }

            [ProtoBuf.ProtoMember(3)]
            public int? StartRow { get; set; }

            [ProtoBuf.ProtoMember(4)]
            public int? Count { get; set; }

            [ProtoBuf.ProtoMember(5)]
            public bool Compressed { get; set; }

            [ProtoBuf.ProtoMember(6)]
            public ListUpdateType? UpdateType { get; set; }

            [ProtoBuf.ProtoMember(7)]
            public byte[] ListData { get; set; }

            [ProtoBuf.ProtoMember(8)]
            public int? FireEventOnComplete { get; set; }

            [ProtoBuf.ProtoMember(9)]
            public bool? SaveList { get; set; }

            public override string ToString ()
            {
                return string.Format ("[SetListDataMessage: ListType={0}, ListVersion={1}, StartRow={2}, Count={3}, Compressed={4}, UpdateType={5}, " +
                                      "ListData=[{6}], FireEventOnComplete={7}]", 
                                      ListType, ListVersion, StartRow, Count, Compressed, UpdateType, Summary (ListData), FireEventOnComplete);
            }
        }

        /// <summary>
        /// NewListVersion arrives here as its own field, separate from the ListVersion sent in the
        /// request.
        /// </summary>
        [ProtoBuf.ProtoContract()]
        public class SetListDataMessageReceipt : IFuriousReceipt {
            [ProtoBuf.ProtoMember(1)]
            public MessageStatus? Status { get; set; }

            [ProtoBuf.ProtoMember(2)]
            public int? NewListVersion { get; set; }

            public override string ToString ()
            {
                return string.Format ("[SetListDataMessageReceipt: Status={0}, NewListVersion={1}]", Status, NewListVersion);
            }
        }

        /// <summary>
        /// Describes one list column; its nullable fields stay null when the sender omits them.
        /// </summary>
        [ProtoBuf.ProtoContract()]
        public class ColumnInfo {
            [ProtoBuf.ProtoMember(1)]
            public string ColumnName { get; set; }

            [ProtoBuf.ProtoMember(2)]
            public ListDataType? DataType { get; set; }

            [ProtoBuf.ProtoMember(3)]
            public int? ColumnWidth { get; set; }

            public override string ToString ()
            {
                return string.Format ("[ColumnInfo: ColumnName={0}, DataType={1}, ColumnWidth={2}]", ColumnName, DataType, ColumnWidth);
            }
        }

        /// <summary>
        /// CanSave is declared after UnitOfMeasure but holds tag 3, while UnitOfMeasure holds tag
        /// 4; the wire order follows the tags.
        /// </summary>
        [ProtoBuf.ProtoContract()]
        public class VariableInfo {
            [ProtoBuf.ProtoMember(1)]
            public int? Key { get; set; }

            [ProtoBuf.ProtoMember(2)]
            public string Name { get; set; }

            [ProtoBuf.ProtoMember(4)]
            public string UnitOfMeasure { get; set; }

            [ProtoBuf.ProtoMember(3)]
            public bool? CanSave { get; set; }

            public override string ToString ()
            {
                return string.Format ("[VariableInfo: Key={0}, Name={1}, UnitOfMeasure={2}, CanSave={3}]", 
                                      Key, Name, UnitOfMeasure, CanSave);
            }
        }

        [ProtoBuf.ProtoContract()]
        public class StringInfo {
            [ProtoBuf.ProtoMember(1)]
            public int? Key { get; set; }

            [ProtoBuf.ProtoMember(2)]
            public string Name { get; set; }

            public override string ToString ()
            {
                return string.Format ("[StringInfo: Key={0}, Name={1}]", Key, Name);
            }
        }

        [ProtoBuf.ProtoContract()]
        public class EventInfo {
            [ProtoBuf.ProtoMember(1)]
            public int? Key { get; set; }

            [ProtoBuf.ProtoMember(2)]
            public string Name { get; set; }

            public override string ToString ()
            {
                return string.Format ("[EventInfo: Key={0}, Name={1}]", Key, Name);
            }
        }

        /// <summary>
        /// VariableList sits at tag 3, so tags 1 and 2 are unused in this message.
        /// </summary>
        [ProtoBuf.ProtoContract()]
        public class GetVariableMessage : IFuriousRequest {
            public MessageTypes MessageType { get { return MessageTypes.GetVariableMessage; } }

            /// <summary>
            /// Encoded as a repeated int field with one entry per requested key.
            /// </summary>
            [ProtoBuf.ProtoMember(3)]
            public int[] VariableList { get; set; }

            public override string ToString ()
            {
                return string.Format ("[GetVariableMessage: VariableList=[{0}]]", string.Join (",", VariableList));
            }
        }

        [ProtoBuf.ProtoContract()]
        public class GetVariableMessageReceipt : IFuriousReceipt {
            [ProtoBuf.ProtoMember(1)]
            public MessageStatus? Status { get; set; }

            [ProtoBuf.ProtoMember(2)]
            public VariableCurrentValue[] CurrentValues { get; set; }

            public override string ToString ()
            {
                // A null CurrentValues is replaced by an empty array, so the list prints as empty.
                return string.Format ("[GetVariableMessageReceipt: Status={0}, CurrentValues={1}]", Status, String.Join (",", CurrentValues ?? new object[0]));
            }
        }

        /// <summary>
        /// IsValid is sent beside Value, so a reading with a valid Value can be told apart from one
        /// the sender flags as not valid.
        /// </summary>
        [ProtoBuf.ProtoContract()]
        public class VariableCurrentValue {
            [ProtoBuf.ProtoMember(1)]
            public int? Key { get; set; }

            [ProtoBuf.ProtoMember(2)]
            public double? Value { get; set; }

            [ProtoBuf.ProtoMember(3)]
            public bool? IsValid { get; set; }

            public override string ToString ()
            {
                return string.Format ("[VariableCurrentValue: Key={0}, Value={1}, IsValid={2}]", Key, Value, IsValid);
            }
        }

        /// <summary>
        /// SaveAll is an int? here, not a bool, and FireEventOnComplete is an int? as in
        /// SetListDataMessage.
        /// </summary>
        [ProtoBuf.ProtoContract()]
        public class SetVariableMessage : IFuriousRequest {
            public MessageTypes MessageType { get { return MessageTypes.SetVariableMessage; } }

            [ProtoBuf.ProtoMember(1)]
            public int? SaveAll { get; set; }

            [ProtoBuf.ProtoMember(2)]
            public VariableNewValue[] VariableList { get; set; }

            [ProtoBuf.ProtoMember(3)]
            public int? FireEventOnComplete { get; set; }

            public override string ToString ()
            {
                return string.Format ("[SetVariableMessage: SaveAll={0}, VariableList=[{1}], FireEventOnComplete={2}]", 
                                      SaveAll, string.Join (",", VariableList.AsEnumerable()), FireEventOnComplete);
            }
        }

        [ProtoBuf.ProtoContract()]
        public class SetVariableMessageReceipt : IFuriousReceipt {
            [ProtoBuf.ProtoMember(1)]
            public MessageStatus? Status { get; set; }

            public override string ToString ()
            {
                return string.Format ("[SetVariableMessageReceipt: Status={0}]", Status);
            }
        }

        /// <summary>
        /// Carries only a key and a new value; unlike VariableCurrentValue it has no IsValid flag.
        /// </summary>
        [ProtoBuf.ProtoContract()]
        public class VariableNewValue {
            [ProtoBuf.ProtoMember(1)]
            public int? Key { get; set; }

            [ProtoBuf.ProtoMember(2)]
            public double? Value { get; set; }


            public override string ToString ()
            {
                return string.Format ("[VariableNewValue: Key={0}, Value={1}]", Key, Value);
            }


        }

        /// <summary>
        /// These ten classes declare no members, no ProtoContract attribute and no interface, so
        /// they carry no data and report no MessageTypes value.
        /// </summary>
        public class GetStringMessage { }
        public class GetStringMessageReceipt { }
        public class StringCurrentValue { }
        public class SetStringMessage { }
        public class SetStringMessageReceipt { }
        public class StringNewValue { }
        public class FirmwareLoad { }
        public class FirmwareLoadReceipt { }
        public class SendEventMessage { }
        public class SendEventMessageReceipt { }

        #endregion
        #endregion
		
        /// <summary>
        /// Builds a short hex digest of a byte array for the ToString methods above; null gives an
        /// empty string, so a missing payload prints as empty brackets.
        /// </summary>
        private static string Summary (byte[] data)
        {
            if (data == null)
                return string.Empty;
            
            // Arrays of five bytes or fewer, including an empty one, go through the Bin2Hex
            // extension from DalleVik.Portable.Extensions in full.
            if (data.Length <= 5) {
                return data.Bin2Hex();
            } else {
                // Prints the first two bytes, the count of omitted middle bytes (Length minus 3)
                // and the last byte; for eight bytes 0A 0B 0C 0D 0E 0F 10 1F this gives "0A
                // 0B..(5)..1F". Last comes from System.Linq.
                return string.Format ("{0:X2} {1:X2}..({2})..{3:X2}", data [0], data [1], data.Length - 3, data.Last ());
            }
        }

        /// <summary>
        /// A long counter that the constructor zeroes; no code here changes it.
        /// </summary>
        public long BytesRead { get; set; }
    }
}
