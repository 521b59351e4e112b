/*
 * Protobuf-net contract carrying an integer event key and an EventMessageTypes value, both as
 * varints.
 */
using System.ComponentModel;
using ProtoBuf;

namespace DalleVik.Portable.Ivi.Dortabex.V2017
{
	[ProtoContract(Name = @"SendEventMessage")]
	public partial class SendEventMessage : global::ProtoBuf.IExtensible
	{

		private int _EventKey;
		/// <summary>
		/// Zero matches the default and is not written, so a key of 0 and an absent key decode the
		/// same.
		/// </summary>
		[ProtoMember(1, IsRequired = false, Name = @"EventKey", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		[DefaultValue(default(int))]
		public int EventKey
		{
			get { return _EventKey; }
			set { _EventKey = value; }
		}
		private EventMessageTypes _MessageType;
		/// <summary>
		/// Left out of the output when it equals EventId.
		/// </summary>
		[ProtoMember(2, IsRequired = false, Name = @"MessageType", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		[DefaultValue(EventMessageTypes.EventId)]
		public EventMessageTypes MessageType
		{
			get { return _MessageType; }
			set { _MessageType = value; }
		}

		private global::ProtoBuf.IExtension extensionObject;
		global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
		{ return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
	}

}
