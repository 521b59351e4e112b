/*
 * Protobuf-net reply contract reporting a file fetch: status, size, a compressed flag with the
 * uncompressed size, and a failure text. Tags run 1, 2, 3, 6 and 999, and only these numbers tie a
 * property to its bytes on the wire.
 */
using System.ComponentModel;
using ProtoBuf;

namespace DalleVik.Portable.Ivi.Dortabex.V2017
{
	[ProtoContract(Name = @"GetFileMessageReceipt")]
	public partial class GetFileMessageReceipt : global::ProtoBuf.IExtensible
	{

		private MessageStatus _Status;
		[ProtoMember(1, IsRequired = false, Name = @"Status", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		[DefaultValue(MessageStatus.Failure)]
		public MessageStatus Status
		{
			get { return _Status; }
			set { _Status = value; }
		}
		private int _FileSize;
		/// <summary>
		/// Sent as a plain varint, so a negative value costs ten bytes. Zero is the default and is
		/// left out.
		/// </summary>
		[ProtoMember(2, IsRequired = false, Name = @"FileSize", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		[DefaultValue(default(int))]
		public int FileSize
		{
			get { return _FileSize; }
			set { _FileSize = value; }
		}
		private bool _Compressed;
		[ProtoMember(3, IsRequired = false, Name = @"Compressed", DataFormat = global::ProtoBuf.DataFormat.Default)]
		[DefaultValue(default(bool))]
		public bool Compressed
		{
			get { return _Compressed; }
			set { _Compressed = value; }
		}
		private int _UncompressedSize;
		/// <summary>
		/// Tag 6, not 4; changing a tag number breaks decoding against any peer that uses the old
		/// one.
		/// </summary>
		[ProtoMember(6, IsRequired = false, Name = @"UncompressedSize", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		[DefaultValue(default(int))]
		public int UncompressedSize
		{
			get { return _UncompressedSize; }
			set { _UncompressedSize = value; }
		}
		private string _FailureReason = @"";
		/// <summary>
		/// The empty string is both the initial value and the default, so a reply with no reason
		/// carries no tag 999.
		/// </summary>
		[ProtoMember(999, IsRequired = false, Name = @"FailureReason", DataFormat = global::ProtoBuf.DataFormat.Default)]
		[DefaultValue("")]
		public string FailureReason
		{
			get { return _FailureReason; }
			set { _FailureReason = value; }
		}

		private global::ProtoBuf.IExtension extensionObject;
		global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
		{ return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
	}

}
