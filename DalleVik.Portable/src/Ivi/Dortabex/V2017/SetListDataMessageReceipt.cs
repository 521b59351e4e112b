/*
 * Protobuf-net reply contract with a status, the list version after the update, and a failure
 * text.
 */
using System.ComponentModel;
using ProtoBuf;

namespace DalleVik.Portable.Ivi.Dortabex.V2017
{
	[ProtoContract(Name = @"SetListDataMessageReceipt")]
	public partial class SetListDataMessageReceipt : global::ProtoBuf.IExtensible
	{

		private MessageStatus _Status;
		/// <summary>
		/// Omitted when it equals Failure.
		/// </summary>
		[ProtoMember(1, IsRequired = false, Name = @"Status", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		[DefaultValue(MessageStatus.Failure)]
		public MessageStatus Status
		{
			get { return _Status; }
			set { _Status = value; }
		}
		private int _NewListVersion;
		/// <summary>
		/// A zero version is not written and decodes as 0.
		/// </summary>
		[ProtoMember(2, IsRequired = false, Name = @"NewListVersion", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		[DefaultValue(default(int))]
		public int NewListVersion
		{
			get { return _NewListVersion; }
			set { _NewListVersion = value; }
		}
		private string _FailureReason = @"";
		/// <summary>
		/// Tag 999 with a two-byte key; an empty reason is omitted.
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
