/*
 * Protobuf-net contract describing a file sent to the device: location, name, size, an event key,
 * compression details and a SetFileMessageType. Every field is optional and is dropped from the
 * output while it holds its declared default. Tags run 1 to 6 and then 8.
 */
using System.ComponentModel;
using ProtoBuf;

namespace DalleVik.Portable.Ivi.Dortabex.V2017
{
	[ProtoContract(Name = @"SetFileMessage")]
	public partial class SetFileMessage : global::ProtoBuf.IExtensible
	{

		private FileLocation _Location = FileLocation.eUsbStick;
		[ProtoMember(1, IsRequired = false, Name = @"Location", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		[DefaultValue(FileLocation.eUsbStick)]
		public FileLocation Location
		{
			get { return _Location; }
			set { _Location = value; }
		}
		private string _Name = @"";
		[ProtoMember(2, IsRequired = false, Name = @"Name", DataFormat = global::ProtoBuf.DataFormat.Default)]
		[DefaultValue("")]
		public string Name
		{
			get { return _Name; }
			set { _Name = value; }
		}
		private int _FileSize;
		/// <summary>
		/// A varint, so small sizes are cheap but a negative size would take ten bytes.
		/// </summary>
		[ProtoMember(3, IsRequired = false, Name = @"FileSize", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		[DefaultValue(default(int))]
		public int FileSize
		{
			get { return _FileSize; }
			set { _FileSize = value; }
		}
		private int _EventKey;
		[ProtoMember(4, IsRequired = false, Name = @"EventKey", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		[DefaultValue(default(int))]
		public int EventKey
		{
			get { return _EventKey; }
			set { _EventKey = value; }
		}
		private bool _Compressed;
		/// <summary>
		/// Compressed and UncompressedSize travel as separate fields. Nothing in this contract
		/// keeps them consistent, so the sender sets both.
		/// </summary>
		[ProtoMember(5, IsRequired = false, Name = @"Compressed", DataFormat = global::ProtoBuf.DataFormat.Default)]
		[DefaultValue(default(bool))]
		public bool Compressed
		{
			get { return _Compressed; }
			set { _Compressed = value; }
		}
		private int _UncompressedSize;
		[ProtoMember(6, IsRequired = false, Name = @"UncompressedSize", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		[DefaultValue(default(int))]
		public int UncompressedSize
		{
			get { return _UncompressedSize; }
			set { _UncompressedSize = value; }
		}
		private SetFileMessageType _MessageType;
		/// <summary>
		/// Tag numbers, not names or order, bind the wire format; this field uses tag 8 and is
		/// omitted when it equals AddFile.
		/// </summary>
		[ProtoMember(8, IsRequired = false, Name = @"MessageType", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		[DefaultValue(SetFileMessageType.AddFile)]
		public SetFileMessageType MessageType
		{
			get { return _MessageType; }
			set { _MessageType = value; }
		}

		private global::ProtoBuf.IExtension extensionObject;
		global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
		{ return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
	}

}
