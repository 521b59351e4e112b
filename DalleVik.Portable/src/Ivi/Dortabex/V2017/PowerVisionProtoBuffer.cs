/*
 * Declares the protobuf-net contracts for this protocol's message codes, file-operation kinds and
 * variable save option. Each enum and member carries an explicit protobuf Name and Value, so the
 * wire values stay fixed even if members are renamed or reordered. Message codes come in pairs,
 * where each receipt is its request plus one.
 */
using ProtoBuf;

namespace DalleVik.Portable.Ivi.Dortabex.V2017
{
    [ProtoContract(Name = "PowerVisionProtoBufferTypes")]
    public enum PowerVisionProtoBufferTypes
    {
        /// <summary>
        /// Zero is the C# enum default, so a message type that is never set reads as eNoMessage.
        /// </summary>
        [ProtoEnum(Name = "eNoMessage", Value = 0)]
        eNoMessage = 0,
        /// <summary>
        /// From 1 to 18 the requests are odd and the receipts even, for example eGetVariableMessage
        /// 5 and eGetVariableMessageReceipt 6.
        /// </summary>
        [ProtoEnum(Name = "eGetDeviceInfoMessage", Value = 1)]
        eGetDeviceInfoMessage = 1,
        [ProtoEnum(Name = "eGetDeviceInfoMessageReceipt", Value = 2)]
        eGetDeviceInfoMessageReceipt = 2,
        [ProtoEnum(Name = "eGetListInfoMessage", Value = 3)]
        eGetListInfoMessage = 3,
        [ProtoEnum(Name = "eGetListInfoMessageReceipt", Value = 4)]
        eGetListInfoMessageReceipt = 4,
        [ProtoEnum(Name = "eGetVariableMessage", Value = 5)]
        eGetVariableMessage = 5,
        [ProtoEnum(Name = "eGetVariableMessageReceipt", Value = 6)]
        eGetVariableMessageReceipt = 6,
        [ProtoEnum(Name = "eSetVariableMessage", Value = 7)]
        eSetVariableMessage = 7,
        [ProtoEnum(Name = "eSetVariableMessageReceipt", Value = 8)]
        eSetVariableMessageReceipt = 8,
        [ProtoEnum(Name = "eGetListDataMessage", Value = 9)]
        eGetListDataMessage = 9,
        [ProtoEnum(Name = "eGetListDataMessageReceipt", Value = 10)]
        eGetListDataMessageReceipt = 10,
        [ProtoEnum(Name = "eSetListDataMessage", Value = 11)]
        eSetListDataMessage = 11,
        [ProtoEnum(Name = "eSetListDataMessageReceipt", Value = 12)]
        eSetListDataMessageReceipt = 12,
        [ProtoEnum(Name = "eGetStringMessage", Value = 13)]
        eGetStringMessage = 13,
        [ProtoEnum(Name = "eGetStringMessageReceipt", Value = 14)]
        eGetStringMessageReceipt = 14,
        [ProtoEnum(Name = "eSetStringMessage", Value = 15)]
        eSetStringMessage = 15,
        [ProtoEnum(Name = "eSetStringMessageReceipt", Value = 16)]
        eSetStringMessageReceipt = 16,
        [ProtoEnum(Name = "eSendEventMessage", Value = 17)]
        eSendEventMessage = 17,
        [ProtoEnum(Name = "eSendEventMessageReceipt", Value = 18)]
        eSendEventMessageReceipt = 18,
        /// <summary>
        /// The file messages use the top six 16-bit values, 0xFFFA to 0xFFFF, where requests are
        /// even and receipts odd. Only the plus-one pairing rule holds across both blocks.
        /// </summary>
        [ProtoEnum(Name = "eGetFileListMessage", Value = 0xFFFA)]
        eGetFileListMessage = 65530,
        [ProtoEnum(Name = "eGetFileListMessageReceipt", Value = 0xFFFB)]
        eGetFileListMessageReceipt = 65531,
        [ProtoEnum(Name = "eGetFileMessage", Value = 0xFFFC)]
        eGetFileMessage = 65532,
        [ProtoEnum(Name = "eGetFileMessageReceipt", Value = 0xFFFD)]
        eGetFileMessageReceipt = 65533,
        [ProtoEnum(Name = "eSetFileMessage", Value = 0xFFFE)]
        eSetFileMessage = 65534,
        [ProtoEnum(Name = "eSetFileMessageReceipt", Value = 0xFFFF)]
        eSetFileMessageReceipt = 65535
    }

    /// <summary>
    /// Kinds of change a set-file message makes; AddFile is zero and so is the default.
    /// </summary>
    [ProtoContract(Name = "SetFileMessageType")]
    public enum SetFileMessageType
    {
        [ProtoEnum(Name = "AddFile", Value = 0)]
        AddFile = 0,
        [ProtoEnum(Name = "AppendFile", Value = 1)]
        AppendFile = 1,
        [ProtoEnum(Name = "DeleteFile", Value = 2)]
        DeleteFile = 2
    }

    /// <summary>
    /// Whether variables are saved; DoNotSave is zero and so is the default.
    /// </summary>
    [ProtoContract(Name = "VariableSaveOption")]
    public enum VariableSaveOption
    {
        [ProtoEnum(Name = "DoNotSave", Value = 0)]
        DoNotSave = 0,
        [ProtoEnum(Name = "SaveVariables", Value = 1)]
        SaveVariables = 1
    }
}
