/*
 * Protobuf-net reply contract with a status and a failure text, plus the extension store for
 * unrecognised fields.
 */
using System.ComponentModel;
using ProtoBuf;

namespace DalleVik.Portable.Ivi.Dortabex.V2017
{
	[ProtoContract(Name = @"SendEventMessageReceipt")]
	public partial class SendEventMessageReceipt : global::ProtoBuf.IExtensible
	{

		private MessageStatus _Status;
		/// <summary>
		/// Not written when it equals Failure, its declared default.
		/// </summary>
		[ProtoMember(1, IsRequired = false, Name = @"Status", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		[DefaultValue(MessageStatus.Failure)]
		public MessageStatus Status
		{
			get { return _Status; }
			set { _Status = value; }
		}
		private string _FailureReason = @"";
		/// <summary>
		/// Tag 999 needs a two-byte key, and a blank reason is omitted.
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
