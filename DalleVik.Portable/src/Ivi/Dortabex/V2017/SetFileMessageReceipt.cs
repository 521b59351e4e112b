/*
 * Protobuf-net reply contract with a status, a free-text Results string under tag 2 and a failure
 * text under tag 999.
 */
using System.ComponentModel;
using ProtoBuf;

namespace DalleVik.Portable.Ivi.Dortabex.V2017
{
	[ProtoContract(Name = @"SetFileMessageReceipt")]
	public partial class SetFileMessageReceipt : global::ProtoBuf.IExtensible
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
		/// <summary>
		/// Empty by default, and then not written.
		/// </summary>
		private string _Results = @"";
		[ProtoMember(2, IsRequired = false, Name = @"Results", DataFormat = global::ProtoBuf.DataFormat.Default)]
		[DefaultValue("")]
		public string Results
		{
			get { return _Results; }
			set { _Results = value; }
		}
		private string _FailureReason = @"";
		/// <summary>
		/// Tag 999 takes a two-byte key; an empty reason is omitted.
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
