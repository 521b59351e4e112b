/*
 * Protobuf-net contract for a block of list rows: which list and version, the starting row and
 * count, how to apply them, the row bytes, and two follow-up options. Every field is optional and
 * is omitted when it holds its declared default, so zero values for StartRow, Count and
 * FireEventOnComplete never reach the wire.
 */
using System.ComponentModel;
using ProtoBuf;

namespace DalleVik.Portable.Ivi.Dortabex.V2017
{
	[ProtoContract(Name = @"SetListDataMessage")]
	public partial class SetListDataMessage : global::ProtoBuf.IExtensible
	{

		/// <summary>
		/// None is both the initializer and the default, so an unset type is not sent and reads
		/// back as None.
		/// </summary>
		private ListManagerType _ListType = ListManagerType.None;
		[ProtoMember(1, IsRequired = false, Name = @"ListType", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		[DefaultValue(ListManagerType.None)]
		public ListManagerType ListType
		{
			get { return _ListType; }
			set { _ListType = value; }
		}
		private int _ListVersion;
		/// <summary>
		/// Once decoded, a zero version cannot be told apart from an absent one.
		/// </summary>
		[ProtoMember(2, IsRequired = false, Name = @"ListVersion", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		[DefaultValue(default(int))]
		public int ListVersion
		{
			get { return _ListVersion; }
			set { _ListVersion = value; }
		}
		private int _StartRow;
		/// <summary>
		/// A zero StartRow is omitted, so a block of rows 0 to 9 sends only Count = 10 under tag 4.
		/// </summary>
		[ProtoMember(3, IsRequired = false, Name = @"StartRow", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		[DefaultValue(default(int))]
		public int StartRow
		{
			get { return _StartRow; }
			set { _StartRow = value; }
		}
		private int _Count;
		[ProtoMember(4, IsRequired = false, Name = @"Count", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		[DefaultValue(default(int))]
		public int Count
		{
			get { return _Count; }
			set { _Count = value; }
		}
		private bool _Compressed;
		[ProtoMember(5, IsRequired = false, Name = @"Compressed", DataFormat = global::ProtoBuf.DataFormat.Default)]
		[DefaultValue(default(bool))]
		public bool Compressed
		{
			get { return _Compressed; }
			set { _Compressed = value; }
		}
		private ListUpdateType _UpdateType;
		/// <summary>
		/// Omitted when it equals Insert.
		/// </summary>
		[ProtoMember(6, IsRequired = false, Name = @"UpdateType", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		[DefaultValue(ListUpdateType.Insert)]
		public ListUpdateType UpdateType
		{
			get { return _UpdateType; }
			set { _UpdateType = value; }
		}
		private byte[] _ListData;
		/// <summary>
		/// Raw bytes, written only when not null. The Compressed flag at tag 5 is separate, and
		/// this contract does not check it against the bytes.
		/// </summary>
		[ProtoMember(7, IsRequired = false, Name = @"ListData", DataFormat = global::ProtoBuf.DataFormat.Default)]
		[DefaultValue(null)]
		public byte[] ListData
		{
			get { return _ListData; }
			set { _ListData = value; }
		}
		private int _FireEventOnComplete;
		/// <summary>
		/// An int rather than a bool; zero is the default and is left out.
		/// </summary>
		[ProtoMember(8, IsRequired = false, Name = @"FireEventOnComplete", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		[DefaultValue(default(int))]
		public int FireEventOnComplete
		{
			get { return _FireEventOnComplete; }
			set { _FireEventOnComplete = value; }
		}
		private bool _SaveList;
		/// <summary>
		/// Only true is written.
		/// </summary>
		[ProtoMember(9, IsRequired = false, Name = @"SaveList", DataFormat = global::ProtoBuf.DataFormat.Default)]
		[DefaultValue(default(bool))]
		public bool SaveList
		{
			get { return _SaveList; }
			set { _SaveList = value; }
		}

		private global::ProtoBuf.IExtension extensionObject;
		global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
		{ return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
	}

}
