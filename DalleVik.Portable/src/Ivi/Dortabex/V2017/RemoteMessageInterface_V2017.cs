/*
 * Declares the protobuf-net message contracts for a request and receipt exchange. Each request
 * class (list info, variables, strings, list data) has a matching Receipt class, and the small
 * item classes are nested into them as repeated fields. The classes hold no logic: protobuf-net
 * reads each ProtoMember number to pick the wire field, so changing a number breaks compatibility
 * with any peer that still uses the old one. Every scalar field's initializer equals its
 * DefaultValue attribute, so a value equal to the default is left off the wire and the receiver's
 * fresh instance already holds it. Each class also keeps unrecognised fields in an extension
 * object.
 */
namespace DalleVik.Portable.Ivi.Dortabex.V2017
{
    #region VariableInfo
    /// <summary>
    /// Describes one numeric variable by an integer Key, plus a display Name, a save flag, unit
    /// text and a group number. Its Key has the same int type and varint encoding as the keys in
    /// GetVariableMessage.VariableList, VariableCurrentValue and VariableNewValue.
    /// </summary>
    [global::ProtoBuf.ProtoContract(Name = "VariableInfo")]
    public class VariableInfo : global::ProtoBuf.IExtensible
    {
        /// <summary>
        /// protobuf-net builds the instance through this parameterless constructor before it reads
        /// any field. Every initializer below has therefore already run, and a field missing from
        /// the input keeps its initial value.
        /// </summary>
        public VariableInfo() { }

        /// <summary>
        /// DataFormat.TwosComplement writes a plain varint: 5 takes one byte, 300 takes two, and
        /// any negative int takes ten because it is sign-extended to 64 bits. A Key of 0 equals the
        /// DefaultValue and is not written, so a receiver cannot tell key 0 from a missing key.
        /// </summary>
        private int _Key;
        [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name = "Key", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(int))]
        public int Key
        {
            get { return _Key; }
            set { _Key = value; }
        }
        /// <summary>
        /// The empty-string initializer matches DefaultValue(""), so an empty Name is not written
        /// and the receiver's instance already holds "". A Name set to null on the sender is also
        /// skipped, and it arrives as "" rather than null.
        /// </summary>
        private string _Name = "";
        [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name = "Name", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }
        /// <summary>
        /// False is the default, so the flag is not written. Only true costs bytes: key 24 (field
        /// 3, varint type) followed by the value byte 1.
        /// </summary>
        private bool _CanSave;
        [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name = "CanSave", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(default(bool))]
        public bool CanSave
        {
            get { return _CanSave; }
            set { _CanSave = value; }
        }
        private string _UnitOfMeasure = "";
        [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name = "UnitOfMeasure", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string UnitOfMeasure
        {
            get { return _UnitOfMeasure; }
            set { _UnitOfMeasure = value; }
        }
        /// <summary>
        /// Field 5 gives key byte 40, which still fits the one-byte keys used by fields 1 to 15.
        /// </summary>
        private int _GroupIndex;
        [global::ProtoBuf.ProtoMember(5, IsRequired = false, Name = "GroupIndex", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(int))]
        public int GroupIndex
        {
            get { return _GroupIndex; }
            set { _GroupIndex = value; }
        }
        /// <summary>
        /// Starts as null. protobuf-net asks for this object, creating it, when the input holds a
        /// field number with no ProtoMember here, such as a field 6 from a peer with more members.
        /// It stores the raw bytes there and writes them back when the object is serialized again,
        /// so unknown data survives a read-then-write round trip.
        /// </summary>
        private global::ProtoBuf.IExtension extensionObject;
        /// <summary>
        /// With createIfMissing false, this hands back the existing extension object or null. With
        /// true, the shared Extensible helper creates it and stores it in the field passed by ref.
        /// </summary>
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }
    #endregion

    #region StringInfo
    /// <summary>
    /// Describes one string entry with a Key, a Name and a GroupIndex. GroupIndex is field 3 here
    /// but field 5 in VariableInfo, because field numbers belong to each contract and are not
    /// shared between classes.
    /// </summary>
    [global::ProtoBuf.ProtoContract(Name = "StringInfo")]
    public class StringInfo : global::ProtoBuf.IExtensible
    {
        public StringInfo() { }

        /// <summary>
        /// Same varint rules as VariableInfo.Key: 0 is omitted and negative values take ten bytes.
        /// </summary>
        private int _Key;
        [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name = "Key", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(int))]
        public int Key
        {
            get { return _Key; }
            set { _Key = value; }
        }
        private string _Name = "";
        [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name = "Name", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }
        private int _GroupIndex;
        [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name = "GroupIndex", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(int))]
        public int GroupIndex
        {
            get { return _GroupIndex; }
            set { _GroupIndex = value; }
        }
        /// <summary>
        /// Holds unrecognised input fields for this class in the same way as the extension object
        /// of VariableInfo.
        /// </summary>
        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }
    #endregion

    #region EventInfo
    /// <summary>
    /// Describes an event by Key and Name only. When both are at their defaults, an instance
    /// serializes to zero bytes.
    /// </summary>
    [global::ProtoBuf.ProtoContract(Name = "EventInfo")]
    public class EventInfo : global::ProtoBuf.IExtensible
    {
        public EventInfo() { }

        private int _Key;
        [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name = "Key", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(int))]
        public int Key
        {
            get { return _Key; }
            set { _Key = value; }
        }
        private string _Name = "";
        [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name = "Name", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }
        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }
    #endregion

    #region GetListInfoMessage
    /// <summary>
    /// Request naming one list by its ListManagerType. None is the default and is not written, so a
    /// request for None goes out as an empty message, and an empty input decodes back to None.
    /// </summary>
    [global::ProtoBuf.ProtoContract(Name = "GetListInfoMessage")]
    public class GetListInfoMessage : global::ProtoBuf.IExtensible
    {
        public GetListInfoMessage() { }

        /// <summary>
        /// If this initializer and DefaultValue ever differ, an omitted value decodes as the
        /// initializer rather than as the value the sender held. The two must change together.
        /// </summary>
        private global::DalleVik.Portable.Ivi.Dortabex.V2017.ListManagerType _ListType = global::DalleVik.Portable.Ivi.Dortabex.V2017.ListManagerType.None;
        [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name = "ListType", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(global::DalleVik.Portable.Ivi.Dortabex.V2017.ListManagerType.None)]
        public global::DalleVik.Portable.Ivi.Dortabex.V2017.ListManagerType ListType
        {
            get { return _ListType; }
            set { _ListType = value; }
        }
        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }
    #endregion

    #region GetListInfoMessageReceipt
    /// <summary>
    /// Answer to GetListInfoMessage. It carries a status, a MaxRows figure, the list type, one
    /// ColumnInfo per column and a failure text.
    /// </summary>
    [global::ProtoBuf.ProtoContract(Name = "GetListInfoMessageReceipt")]
    public class GetListInfoMessageReceipt : global::ProtoBuf.IExtensible
    {
        public GetListInfoMessageReceipt() { }

        /// <summary>
        /// Failure is both the initializer and the default. A receipt whose Status was never
        /// assigned is written without field 1 and reads back as Failure on both ends, so a
        /// responder must assign Status to report any other value.
        /// </summary>
        private global::DalleVik.Portable.Ivi.Dortabex.V2017.MessageStatus _Status = global::DalleVik.Portable.Ivi.Dortabex.V2017.MessageStatus.Failure;
        [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name = "Status", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(global::DalleVik.Portable.Ivi.Dortabex.V2017.MessageStatus.Failure)]
        public global::DalleVik.Portable.Ivi.Dortabex.V2017.MessageStatus Status
        {
            get { return _Status; }
            set { _Status = value; }
        }
        /// <summary>
        /// A MaxRows of 0 is not written, and it reads back as 0 whether it was sent or not.
        /// </summary>
        private int _MaxRows;
        [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name = "MaxRows", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(int))]
        public int MaxRows
        {
            get { return _MaxRows; }
            set { _MaxRows = value; }
        }
        /// <summary>
        /// Same enum, default and field encoding as the ListType of the request, at field 3 instead
        /// of 1.
        /// </summary>
        private global::DalleVik.Portable.Ivi.Dortabex.V2017.ListManagerType _ListType = global::DalleVik.Portable.Ivi.Dortabex.V2017.ListManagerType.None;
        [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name = "ListType", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(global::DalleVik.Portable.Ivi.Dortabex.V2017.ListManagerType.None)]
        public global::DalleVik.Portable.Ivi.Dortabex.V2017.ListManagerType ListType
        {
            get { return _ListType; }
            set { _ListType = value; }
        }
        /// <summary>
        /// The list is readonly and has no setter, so protobuf-net appends decoded items to this
        /// same instance. ColumnData is never null: an empty list writes nothing and arrives empty.
        /// </summary>
        private readonly global::System.Collections.Generic.List<global::DalleVik.Portable.Ivi.Dortabex.V2017.ColumnInfo> _ColumnData = new global::System.Collections.Generic.List<global::DalleVik.Portable.Ivi.Dortabex.V2017.ColumnInfo>();
        /// <summary>
        /// Each ColumnInfo is written as its own length-delimited field 4 entry, in list order, and
        /// decoded entries are added in the order they arrive.
        /// </summary>
        [global::ProtoBuf.ProtoMember(4, Name = "ColumnData", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public global::System.Collections.Generic.List<global::DalleVik.Portable.Ivi.Dortabex.V2017.ColumnInfo> ColumnData
        {
            get { return _ColumnData; }
        }

        /// <summary>
        /// Field 999 needs a two-byte key: (999 &lt;&lt; 3) | 2 = 7994, which exceeds 127 and so
        /// takes two varint bytes. Fields 1 to 15 take one byte. Each receipt in this file places
        /// FailureReason at 999.
        /// </summary>
        private string _FailureReason = "";
        [global::ProtoBuf.ProtoMember(999, IsRequired = false, Name = "FailureReason", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string FailureReason
        {
            get { return _FailureReason; }
            set { _FailureReason = value; }
        }
        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }
    #endregion

    #region ColumnInfo
    /// <summary>
    /// Describes one column of a list by name, data type and width. It is carried inside
    /// GetListInfoMessageReceipt.ColumnData.
    /// </summary>
    [global::ProtoBuf.ProtoContract(Name = "ColumnInfo")]
    public class ColumnInfo : global::ProtoBuf.IExtensible
    {
        public ColumnInfo() { }

        private string _ColumnName = "";
        [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name = "ColumnName", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string ColumnName
        {
            get { return _ColumnName; }
            set { _ColumnName = value; }
        }
        /// <summary>
        /// Invalid is the initializer and the default, so a column whose type was never set arrives
        /// as Invalid and puts no bytes on the wire for this field.
        /// </summary>
        private global::DalleVik.Portable.Ivi.Dortabex.V2017.ListDataType _DataType = global::DalleVik.Portable.Ivi.Dortabex.V2017.ListDataType.Invalid;
        [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name = "DataType", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(global::DalleVik.Portable.Ivi.Dortabex.V2017.ListDataType.Invalid)]
        public global::DalleVik.Portable.Ivi.Dortabex.V2017.ListDataType DataType
        {
            get { return _DataType; }
            set { _DataType = value; }
        }
        /// <summary>
        /// A width of 0 is omitted and reads back as 0. A negative width would take ten bytes as a
        /// sign-extended varint.
        /// </summary>
        private int _ColumnWidth;
        [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name = "ColumnWidth", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(int))]
        public int ColumnWidth
        {
            get { return _ColumnWidth; }
            set { _ColumnWidth = value; }
        }
        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }
    #endregion

    #region GetVariableMessage
    /// <summary>
    /// Request for numeric variable values. It carries a timestamp threshold, a flag and a list of
    /// integer keys.
    /// </summary>
    [global::ProtoBuf.ProtoContract(Name = "GetVariableMessage")]
    public class GetVariableMessage : global::ProtoBuf.IExtensible
    {
        public GetVariableMessage() { }

        /// <summary>
        /// A long written as a varint; 0 is omitted. It has the same type and encoding as
        /// GetVariableMessageReceipt.LatestTimeStamp, so a value can move from a receipt into a new
        /// request unchanged.
        /// </summary>
        private long _AfterTimeStamp;
        [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name = "AfterTimeStamp", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(long))]
        public long AfterTimeStamp
        {
            get { return _AfterTimeStamp; }
            set { _AfterTimeStamp = value; }
        }
        /// <summary>
        /// The initializer true matches DefaultValue(true). True is never written, and false is
        /// written as key 16 followed by byte 0. The receiver starts at true and only changes to
        /// false when that field is present.
        /// </summary>
        private bool _UseVariableList = true;
        [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name = "UseVariableList", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(true)]
        public bool UseVariableList
        {
            get { return _UseVariableList; }
            set { _UseVariableList = value; }
        }
        /// <summary>
        /// Readonly list of int keys, appended to in place during deserialization. No IsPacked is
        /// set, so each value is written with its own key byte 24. For example, [3, 7] encodes as
        /// 24 3 24 7, four bytes, and duplicates are kept in order.
        /// </summary>
        private readonly global::System.Collections.Generic.List<int> _VariableList = new global::System.Collections.Generic.List<int>();
        [global::ProtoBuf.ProtoMember(3, Name = "VariableList", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public global::System.Collections.Generic.List<int> VariableList
        {
            get { return _VariableList; }
        }

        /// <summary>
        /// Holds unrecognised input fields for this request in the same way as the other contracts.
        /// </summary>
        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }
    #endregion

    #region GetVariableMessageReceipt
    /// <summary>
    /// Answer to GetVariableMessage. It carries a status, the current values, the newest timestamp
    /// and a failure text at field 999.
    /// </summary>
    [global::ProtoBuf.ProtoContract(Name = "GetVariableMessageReceipt")]
    public class GetVariableMessageReceipt : global::ProtoBuf.IExtensible
    {
        public GetVariableMessageReceipt() { }

        /// <summary>
        /// Defaults to Failure as in every receipt here. A receipt that left Status unset is read
        /// as Failure.
        /// </summary>
        private global::DalleVik.Portable.Ivi.Dortabex.V2017.MessageStatus _Status = global::DalleVik.Portable.Ivi.Dortabex.V2017.MessageStatus.Failure;
        [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name = "Status", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(global::DalleVik.Portable.Ivi.Dortabex.V2017.MessageStatus.Failure)]
        public global::DalleVik.Portable.Ivi.Dortabex.V2017.MessageStatus Status
        {
            get { return _Status; }
            set { _Status = value; }
        }
        /// <summary>
        /// Each VariableCurrentValue is a length-delimited field 2 entry. The list starts empty and
        /// is never replaced, only added to.
        /// </summary>
        private readonly global::System.Collections.Generic.List<global::DalleVik.Portable.Ivi.Dortabex.V2017.VariableCurrentValue> _CurrentValues = new global::System.Collections.Generic.List<global::DalleVik.Portable.Ivi.Dortabex.V2017.VariableCurrentValue>();
        [global::ProtoBuf.ProtoMember(2, Name = "CurrentValues", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public global::System.Collections.Generic.List<global::DalleVik.Portable.Ivi.Dortabex.V2017.VariableCurrentValue> CurrentValues
        {
            get { return _CurrentValues; }
        }
        /// <summary>
        /// 0 is omitted and reads back as 0. Its type and encoding match
        /// GetVariableMessage.AfterTimeStamp.
        /// </summary>
        private long _LatestTimeStamp;
        [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name = "LatestTimeStamp", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(long))]
        public long LatestTimeStamp
        {
            get { return _LatestTimeStamp; }
            set { _LatestTimeStamp = value; }
        }

        /// <summary>
        /// An empty reason is not written. A null assigned here also arrives as "".
        /// </summary>
        private string _FailureReason = "";
        [global::ProtoBuf.ProtoMember(999, IsRequired = false, Name = "FailureReason", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string FailureReason
        {
            get { return _FailureReason; }
            set { _FailureReason = value; }
        }
        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }
    #endregion

    #region VariableCurrentValue
    /// <summary>
    /// One numeric variable's value in a receipt: Key, double Value and an IsValid flag.
    /// </summary>
    [global::ProtoBuf.ProtoContract(Name = "VariableCurrentValue")]
    public class VariableCurrentValue : global::ProtoBuf.IExtensible
    {
        public VariableCurrentValue() { }

        private int _Key;
        [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name = "Key", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(int))]
        public int Key
        {
            get { return _Key; }
            set { _Key = value; }
        }
        /// <summary>
        /// 0.0 equals the DefaultValue and is not written, so a missing Value and a zero Value read
        /// back the same.
        /// </summary>
        private double _Value;
        [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name = "Value", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(double))]
        public double Value
        {
            get { return _Value; }
            set { _Value = value; }
        }
        /// <summary>
        /// False is the default and is not written, so an entry whose flag was never set arrives
        /// with IsValid false.
        /// </summary>
        private bool _IsValid;
        [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name = "IsValid", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(default(bool))]
        public bool IsValid
        {
            get { return _IsValid; }
            set { _IsValid = value; }
        }
        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }
    #endregion

    #region SetVariableMessage
    /// <summary>
    /// Request that assigns new numeric values. Its members start at field 2, and no member here
    /// uses field 1. A field 1 from a peer therefore lands in the extension object rather than in
    /// any property.
    /// </summary>
    [global::ProtoBuf.ProtoContract(Name = "SetVariableMessage")]
    public class SetVariableMessage : global::ProtoBuf.IExtensible
    {
        public SetVariableMessage() { }

        /// <summary>
        /// Readonly list of VariableNewValue written as field 2 entries in list order. An empty
        /// list writes nothing.
        /// </summary>
        private readonly global::System.Collections.Generic.List<global::DalleVik.Portable.Ivi.Dortabex.V2017.VariableNewValue> _VariableList = new global::System.Collections.Generic.List<global::DalleVik.Portable.Ivi.Dortabex.V2017.VariableNewValue>();
        [global::ProtoBuf.ProtoMember(2, Name = "VariableList", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public global::System.Collections.Generic.List<global::DalleVik.Portable.Ivi.Dortabex.V2017.VariableNewValue> VariableList
        {
            get { return _VariableList; }
        }
        /// <summary>
        /// An int varint where 0 is the default and is omitted. Negative values take ten bytes.
        /// </summary>
        private int _FireEventOnComplete;
        [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name = "FireEventOnComplete", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(int))]
        public int FireEventOnComplete
        {
            get { return _FireEventOnComplete; }
            set { _FireEventOnComplete = value; }
        }
        /// <summary>
        /// DoNotSave is both the initializer and the default. A request that never sets SaveOption
        /// carries no field 4 and is read as DoNotSave.
        /// </summary>
        private global::DalleVik.Portable.Ivi.Dortabex.V2017.VariableSaveOption _SaveOption = global::DalleVik.Portable.Ivi.Dortabex.V2017.VariableSaveOption.DoNotSave;
        [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name = "SaveOption", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(global::DalleVik.Portable.Ivi.Dortabex.V2017.VariableSaveOption.DoNotSave)]
        public global::DalleVik.Portable.Ivi.Dortabex.V2017.VariableSaveOption SaveOption
        {
            get { return _SaveOption; }
            set { _SaveOption = value; }
        }
        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }
    #endregion

    #region SetVariableMessageReceipt
    /// <summary>
    /// Answer to SetVariableMessage, carrying only a status and a failure text. With Status unset
    /// and an empty reason, it serializes to zero bytes.
    /// </summary>
    [global::ProtoBuf.ProtoContract(Name = "SetVariableMessageReceipt")]
    public class SetVariableMessageReceipt : global::ProtoBuf.IExtensible
    {
        public SetVariableMessageReceipt() { }

        /// <summary>
        /// Unset Status reads as Failure, so a responder must assign any other outcome explicitly.
        /// </summary>
        private global::DalleVik.Portable.Ivi.Dortabex.V2017.MessageStatus _Status = global::DalleVik.Portable.Ivi.Dortabex.V2017.MessageStatus.Failure;
        [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name = "Status", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(global::DalleVik.Portable.Ivi.Dortabex.V2017.MessageStatus.Failure)]
        public global::DalleVik.Portable.Ivi.Dortabex.V2017.MessageStatus Status
        {
            get { return _Status; }
            set { _Status = value; }
        }

        /// <summary>
        /// The text is at field 999 with a two-byte key, as in the other receipts.
        /// </summary>
        private string _FailureReason = "";
        [global::ProtoBuf.ProtoMember(999, IsRequired = false, Name = "FailureReason", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string FailureReason
        {
            get { return _FailureReason; }
            set { _FailureReason = value; }
        }
        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }
    #endregion

    #region VariableNewValue
    /// <summary>
    /// One new value for a numeric variable: Key and Value only. Unlike VariableCurrentValue, it
    /// has no validity flag.
    /// </summary>
    [global::ProtoBuf.ProtoContract(Name = "VariableNewValue")]
    public class VariableNewValue : global::ProtoBuf.IExtensible
    {
        public VariableNewValue() { }

        private int _Key;
        [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name = "Key", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(int))]
        public int Key
        {
            get { return _Key; }
            set { _Key = value; }
        }
        /// <summary>
        /// 0.0 is the default and is omitted, so assigning zero puts no Value field on the wire.
        /// </summary>
        private double _Value;
        [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name = "Value", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(double))]
        public double Value
        {
            get { return _Value; }
            set { _Value = value; }
        }
        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }
    #endregion

    #region GetStringMessage
    /// <summary>
    /// Request for string values by integer key. It is the only member, so an empty list makes an
    /// empty message.
    /// </summary>
    [global::ProtoBuf.ProtoContract(Name = "GetStringMessage")]
    public class GetStringMessage : global::ProtoBuf.IExtensible
    {
        public GetStringMessage() { }

        /// <summary>
        /// Unpacked field 1 ints use key byte 8 per element. For example, [2, 5] encodes as 8 2 8
        /// 5. The list is readonly and filled in place.
        /// </summary>
        private readonly global::System.Collections.Generic.List<int> _StringList = new global::System.Collections.Generic.List<int>();
        [global::ProtoBuf.ProtoMember(1, Name = "StringList", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public global::System.Collections.Generic.List<int> StringList
        {
            get { return _StringList; }
        }

        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }
    #endregion

    #region GetStringMessageReceipt
    /// <summary>
    /// Answer to GetStringMessage. It carries a status, the string values and a failure text.
    /// </summary>
    [global::ProtoBuf.ProtoContract(Name = "GetStringMessageReceipt")]
    public class GetStringMessageReceipt : global::ProtoBuf.IExtensible
    {
        public GetStringMessageReceipt() { }

        private global::DalleVik.Portable.Ivi.Dortabex.V2017.MessageStatus _Status = global::DalleVik.Portable.Ivi.Dortabex.V2017.MessageStatus.Failure;
        [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name = "Status", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(global::DalleVik.Portable.Ivi.Dortabex.V2017.MessageStatus.Failure)]
        public global::DalleVik.Portable.Ivi.Dortabex.V2017.MessageStatus Status
        {
            get { return _Status; }
            set { _Status = value; }
        }
        /// <summary>
        /// Each StringCurrentValue is a field 2 entry. The list is never null and arrives empty
        /// when nothing was written.
        /// </summary>
        private readonly global::System.Collections.Generic.List<global::DalleVik.Portable.Ivi.Dortabex.V2017.StringCurrentValue> _CurrentValues = new global::System.Collections.Generic.List<global::DalleVik.Portable.Ivi.Dortabex.V2017.StringCurrentValue>();
        [global::ProtoBuf.ProtoMember(2, Name = "CurrentValues", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public global::System.Collections.Generic.List<global::DalleVik.Portable.Ivi.Dortabex.V2017.StringCurrentValue> CurrentValues
        {
            get { return _CurrentValues; }
        }

        /// <summary>
        /// An empty or null reason is not written and arrives as "".
        /// </summary>
        private string _FailureReason = "";
        [global::ProtoBuf.ProtoMember(999, IsRequired = false, Name = "FailureReason", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string FailureReason
        {
            get { return _FailureReason; }
            set { _FailureReason = value; }
        }
        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }
    #endregion

    #region StringCurrentValue
    /// <summary>
    /// One string variable's value in a receipt: an integer Key and a string Value.
    /// </summary>
    [global::ProtoBuf.ProtoContract(Name = "StringCurrentValue")]
    public class StringCurrentValue : global::ProtoBuf.IExtensible
    {
        public StringCurrentValue() { }

        private int _Key;
        [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name = "Key", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(int))]
        public int Key
        {
            get { return _Key; }
            set { _Key = value; }
        }
        /// <summary>
        /// An empty string is omitted and arrives as "". A null Value on the sender also arrives as
        /// "", so the receiver cannot tell empty from null.
        /// </summary>
        private string _Value = "";
        [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name = "Value", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string Value
        {
            get { return _Value; }
            set { _Value = value; }
        }
        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }
    #endregion

    #region SetStringMessage
    /// <summary>
    /// Request that assigns new string values. Its list is field 1 and FireEventOnComplete is field
    /// 2, while SetVariableMessage uses 2 and 3, so the two layouts do not line up on the wire.
    /// Unlike SetVariableMessage, it has no SaveOption.
    /// </summary>
    [global::ProtoBuf.ProtoContract(Name = "SetStringMessage")]
    public class SetStringMessage : global::ProtoBuf.IExtensible
    {
        public SetStringMessage() { }

        /// <summary>
        /// Readonly list of StringNewValue written as field 1 entries in list order. It is appended
        /// to during deserialization.
        /// </summary>
        private readonly global::System.Collections.Generic.List<global::DalleVik.Portable.Ivi.Dortabex.V2017.StringNewValue> _StringList = new global::System.Collections.Generic.List<global::DalleVik.Portable.Ivi.Dortabex.V2017.StringNewValue>();
        [global::ProtoBuf.ProtoMember(1, Name = "StringList", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public global::System.Collections.Generic.List<global::DalleVik.Portable.Ivi.Dortabex.V2017.StringNewValue> StringList
        {
            get { return _StringList; }
        }
        /// <summary>
        /// 0 is the default and is not written. The value has the same encoding as
        /// FireEventOnComplete in SetVariableMessage but a different field number.
        /// </summary>
        private int _FireEventOnComplete;
        [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name = "FireEventOnComplete", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(int))]
        public int FireEventOnComplete
        {
            get { return _FireEventOnComplete; }
            set { _FireEventOnComplete = value; }
        }
        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }
    #endregion

    #region SetStringMessageReceipt
    /// <summary>
    /// Answer to SetStringMessage with only a status and a failure text. Unset fields read back as
    /// Failure and "".
    /// </summary>
    [global::ProtoBuf.ProtoContract(Name = "SetStringMessageReceipt")]
    public class SetStringMessageReceipt : global::ProtoBuf.IExtensible
    {
        public SetStringMessageReceipt() { }

        /// <summary>
        /// Failure is the value seen when Status was never assigned.
        /// </summary>
        private global::DalleVik.Portable.Ivi.Dortabex.V2017.MessageStatus _Status = global::DalleVik.Portable.Ivi.Dortabex.V2017.MessageStatus.Failure;
        [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name = "Status", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(global::DalleVik.Portable.Ivi.Dortabex.V2017.MessageStatus.Failure)]
        public global::DalleVik.Portable.Ivi.Dortabex.V2017.MessageStatus Status
        {
            get { return _Status; }
            set { _Status = value; }
        }

        private string _FailureReason = "";
        [global::ProtoBuf.ProtoMember(999, IsRequired = false, Name = "FailureReason", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string FailureReason
        {
            get { return _FailureReason; }
            set { _FailureReason = value; }
        }
        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }
    #endregion

    #region StringNewValue
    /// <summary>
    /// One new value for a string variable, keyed by int. An empty Value is not written.
    /// </summary>
    [global::ProtoBuf.ProtoContract(Name = "StringNewValue")]
    public class StringNewValue : global::ProtoBuf.IExtensible
    {
        public StringNewValue() { }

        private int _Key;
        [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name = "Key", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(int))]
        public int Key
        {
            get { return _Key; }
            set { _Key = value; }
        }
        /// <summary>
        /// A null Value assigned here is skipped on write, and the receiver sees "".
        /// </summary>
        private string _Value = "";
        [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name = "Value", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string Value
        {
            get { return _Value; }
            set { _Value = value; }
        }
        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }
    #endregion

    #region GetListDataMessage
    /// <summary>
    /// Request for a range of rows from one list. It names the list type, a start row, a row count
    /// and a flag for compressed data.
    /// </summary>
    [global::ProtoBuf.ProtoContract(Name = "GetListDataMessage")]
    public class GetListDataMessage : global::ProtoBuf.IExtensible
    {
        public GetListDataMessage() { }

        private global::DalleVik.Portable.Ivi.Dortabex.V2017.ListManagerType _ListType = global::DalleVik.Portable.Ivi.Dortabex.V2017.ListManagerType.None;
        [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name = "ListType", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(global::DalleVik.Portable.Ivi.Dortabex.V2017.ListManagerType.None)]
        public global::DalleVik.Portable.Ivi.Dortabex.V2017.ListManagerType ListType
        {
            get { return _ListType; }
            set { _ListType = value; }
        }
        /// <summary>
        /// StartRow and Count are varints where 0 is omitted. For example, StartRow 0 with Count 50
        /// writes only Count, as key 24 then byte 50, two bytes, plus ListType when it is not None.
        /// </summary>
        private int _StartRow;
        [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name = "StartRow", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(int))]
        public int StartRow
        {
            get { return _StartRow; }
            set { _StartRow = value; }
        }
        /// <summary>
        /// Count 0 equals the default, so a request for zero rows and a request with no count look
        /// the same on the wire.
        /// </summary>
        private int _Count;
        [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name = "Count", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(int))]
        public int Count
        {
            get { return _Count; }
            set { _Count = value; }
        }
        /// <summary>
        /// False is the default and is omitted. Only a true flag adds the two bytes 32 1.
        /// </summary>
        private bool _Compressed;
        [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name = "Compressed", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(default(bool))]
        public bool Compressed
        {
            get { return _Compressed; }
            set { _Compressed = value; }
        }
        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }
    #endregion

    #region GetListDataMessageReceipt
    /// <summary>
    /// Answer to GetListDataMessage. It carries a status, a row count, a list version number, a
    /// compression flag, the row data as raw bytes and a failure text.
    /// </summary>
    [global::ProtoBuf.ProtoContract(Name = "GetListDataMessageReceipt")]
    public class GetListDataMessageReceipt : global::ProtoBuf.IExtensible
    {
        public GetListDataMessageReceipt() { }

        /// <summary>
        /// As in every receipt here, an unassigned Status reads back as Failure.
        /// </summary>
        private global::DalleVik.Portable.Ivi.Dortabex.V2017.MessageStatus _Status = global::DalleVik.Portable.Ivi.Dortabex.V2017.MessageStatus.Failure;
        [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name = "Status", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(global::DalleVik.Portable.Ivi.Dortabex.V2017.MessageStatus.Failure)]
        public global::DalleVik.Portable.Ivi.Dortabex.V2017.MessageStatus Status
        {
            get { return _Status; }
            set { _Status = value; }
        }
        /// <summary>
        /// 0 is omitted and reads back as 0, so a receipt that reports zero rows carries no field
        /// 2.
        /// </summary>
        private int _RowCount;
        [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name = "RowCount", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(int))]
        public int RowCount
        {
            get { return _RowCount; }
            set { _RowCount = value; }
        }
        /// <summary>
        /// An int varint where 0 is omitted. A receiver that compares versions sees 0 both when
        /// none was sent and when 0 was sent.
        /// </summary>
        private int _ListVersion;
        [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name = "ListVersion", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(int))]
        public int ListVersion
        {
            get { return _ListVersion; }
            set { _ListVersion = value; }
        }
        /// <summary>
        /// Carried at field 4 next to ListData. The contract itself does not change or check the
        /// bytes according to this flag.
        /// </summary>
        private bool _Compressed;
        [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name = "Compressed", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(default(bool))]
        public bool Compressed
        {
            get { return _Compressed; }
            set { _Compressed = value; }
        }
        /// <summary>
        /// Written as a length-delimited field 5 (key 42). Null equals DefaultValue(null) and is
        /// not written, so a receipt without data arrives with ListData null, not an empty array.
        /// Check for null before reading its Length.
        /// </summary>
        private byte[] _ListData;
        [global::ProtoBuf.ProtoMember(5, IsRequired = false, Name = "ListData", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(null)]
        public byte[] ListData
        {
            get { return _ListData; }
            set { _ListData = value; }
        }
        /// <summary>
        /// A failure text at field 999, like the other receipts. An empty string is not written.
        /// </summary>
        private string _FailureReason = "";
        [global::ProtoBuf.ProtoMember(999, IsRequired = false, Name = "FailureReason", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string FailureReason
        {
            get { return _FailureReason; }
            set { _FailureReason = value; }
        }
        /// <summary>
        /// Keeps any input fields that have no member here, so they are written out again on
        /// re-serialization.
        /// </summary>
        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }
    #endregion

}
