/*
 * Protobuf-net reply contract holding a status, a repeated list of FileInfo entries and a failure
 * text, each bound to the wire by its tag number.
 */
using System.ComponentModel;
using ProtoBuf;

namespace DalleVik.Portable.Ivi.Dortabex.V2017
{
	[ProtoContract(Name = @"GetFileListMessageReceipt")]
	public partial class GetFileListMessageReceipt : global::ProtoBuf.IExtensible
	{

		private MessageStatus _Status;
		/// <summary>
		/// Omitted from the output whenever Status equals Failure, its declared default.
		/// </summary>
		[ProtoMember(1, IsRequired = false, Name = @"Status", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		[DefaultValue(MessageStatus.Failure)]
		public MessageStatus Status
		{
			get { return _Status; }
			set { _Status = value; }
		}
		/// <summary>
		/// Get-only and created once, so protobuf-net appends decoded entries to this instance
		/// instead of replacing it. An empty list writes nothing under tag 2.
		/// </summary>
		private readonly global::System.Collections.Generic.List<FileInfo> _Files = new global::System.Collections.Generic.List<FileInfo>();
		[ProtoMember(2, Name = @"Files", DataFormat = global::ProtoBuf.DataFormat.Default)]
		public global::System.Collections.Generic.List<FileInfo> Files
		{
			get { return _Files; }
		}

		private string _FailureReason = @"";
		/// <summary>
		/// Tag 999 is above 15, so its field key takes two bytes on the wire instead of one.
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
